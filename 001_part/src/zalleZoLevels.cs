/// <summary>
/// Severity levels ranked by ascending integer value, with INTERNAL at minus one, below DEBUG.
/// </summary>
public enum zalleZoLevels
{
    INTERNAL = -1,
    DEBUG = 0,
    INFO = 1,
    WARN = 2,
    ERROR = 3,
    FATAL = 4
}
