/// <summary>
/// What the player answered to the review request, kept as JSON in the player prefs.
/// </summary>
public class AskForReviewData
{
    public int ask_count;
    public int lastAskDate;
    public bool never_chosen;
    public bool already_reviewed;
    public int version_number;
}
