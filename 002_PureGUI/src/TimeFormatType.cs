/// <summary>
/// The ways a time span is written: which of weeks, days, hours, minutes and seconds show.
/// </summary>
public enum TimeFormatType
{
	DHMS,
	DHMSNoZeros,
	DHMSReturnThree,
	DHMSNoZerosReturnThree,
	DHMSFirstTwoValuesNoZeros,
	DHMSFirstTwoValuesNoZerosIncludeSeconds,
	DHMSFullName,
	DHMSNoZerosFullName,
	DHMSReturnThreeFullName,
	DHMSNoZerosReturnThreeFullName,
	DHMSFirstTwoValuesNoZerosFullName,
	DHMSFirstTwoValuesNoZerosFullNameIncludeSeconds,
	WDHMS
}
