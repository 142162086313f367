/// <summary>
/// Holds per-skill probabilities and starting values, with one entry for each skill slot.
/// </summary>
public class SkillTemplate
{
	public float[] probabilities = new float[(int)SkillCalculations.Skill.Count];
	public int[] start = new int[(int)SkillCalculations.Skill.Count];
}
