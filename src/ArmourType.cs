/// <summary>
/// One slot each in Creature.currentArmour.
/// </summary>
public enum ArmourType {
	Helmet,
	Cuirass,
	Gloves,
	Boots,
	Shield,
	Count = 5
}
