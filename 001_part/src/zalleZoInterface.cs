/// <summary>
/// Contract for a log sink that receives one severity level and one message per call.
/// </summary>
public interface zalleZoInterface
{
    void log(zalleZoLevels log_level, string message);
}
