/*
 * Base for the tool's commands: holds the shared options and sends progress text to the optional
 * output writer.
 */
namespace Oblatec.DbUp.Commands
{
  public abstract class Command
  {
    protected readonly Options _options;
    public Command(Options options)
    {
      this._options = options;
    }
    public abstract bool Execute();

    public void Write(string msg)
    {
      this._options.OutputWriter?.Invoke(msg);
    }
  }
}
