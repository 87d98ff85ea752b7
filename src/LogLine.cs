/// <summary>
/// One line of the console log.
/// </summary>
public class LogLine
{
    public string Text;
}
