/// <summary>
/// Class ids of the workshops that train units, the keys of their upgrades: the two factories,
/// and a third one whose id no other file names.
/// </summary>
public static class DataFactory
{
	public const int WORKSHOP_TRAIN_UNIT_1_CLASS_ID = 50100;
	public const int WORKSHOP_TRAIN_UNIT_2_CLASS_ID = 50200;
	public const int WORKSHOP_TRAIN_UNIT_3_CLASS_ID = 50300;
}
