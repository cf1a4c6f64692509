using System;
using System.Diagnostics;

namespace DRAVEVIO.Robotics.Tps.Controls
{
  /// <summary>
  /// Deals with the failures that the view's methods catch: reports them, or passes them on to the caller.
  /// </summary>
  public static class ExceptionHelp
  {
    public static void HandleException( object sender, string methodName, Exception e )
    {
      Trace.WriteLine(string.Format("{0}.{1} failed: {2}", sender.GetType().Name, methodName, e.Message));
    }

    public static void GenerateException( object sender, string methodName, Exception e )
    {
      throw new Exception(string.Format("{0}.{1} failed: {2}", sender.GetType().Name, methodName, e.Message), e);
    }
  }
}
