/*
 * Plain data record describing one creature type, including its skills.
 */
using UnityEngine;

public class CreatureTemplate {
	public GameObject	gameObject;
	public string		name;
	public float[]		lightStart = new float[2];
	public bool			flying;
	public SkillTemplate skills = new SkillTemplate();
}
