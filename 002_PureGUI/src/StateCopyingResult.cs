/// <summary>
/// Outcomes of a state copy; success is zero and so the default.
/// </summary>
public enum StateCopyingResult
{
	success,
	failed,
	nothingToChange,
	FromStateIsEmpty,
	toStateIsActiveFromStateIsNotValid,
	toStateIsActiveForWarFromStateIsNotValid,
	toStateIsActiveForWarAndCantEdit,
	toIsNotValidToIsSquadWar,
	toIsNotValidToIsBuilder
}
