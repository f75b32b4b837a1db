// Stand-in for Unity: only the UnityEngine types that the mod uses.
using System.Collections.Generic;

namespace UnityEngine {
  public enum LogType {
    Warning,
    Log
  }

  public enum StackTraceLogType {
    None
  }

  public static class Application {
    public static Dictionary<LogType, StackTraceLogType> StackTraceLogTypes = new Dictionary<LogType, StackTraceLogType>();

    public static void SetStackTraceLogType(LogType logType, StackTraceLogType stackTraceType) => StackTraceLogTypes[logType] = stackTraceType;
  }
}
