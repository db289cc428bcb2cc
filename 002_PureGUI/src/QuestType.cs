/// <summary>
/// The kinds of quest, by the names the server sends.
/// </summary>
public enum QuestType
{
	unknown,
	quest,
	main,
	task,
	tutorial,
	campaign,
	special,
	achievement,
	GP_win,
	star_bonus,
	bonus_redmin,
	earn_redmin
}
