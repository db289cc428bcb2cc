// Stands in for ex2D's exStringHelper.
public static class exStringHelper
{
    public static int CountLinesInString(string text)
    {
        int lines = 1;
        foreach (char c in text)
        {
            if (c == '\n')
                lines++;
        }
        return lines;
    }
}
