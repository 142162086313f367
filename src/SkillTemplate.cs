/// <summary>
/// Thirteen entries, one per skill index.
/// </summary>
public class SkillTemplate
{
	public float[] probabilities = new float[13];
	public int[] start = new int[13];
}
