/*
 * Enumerations for programming language, trainer window state, time display mode and Visual Studio
 * version.
 */
namespace TT
{
    public enum ProgrammingLanguage { CS, VB }

    public enum TrainerWindowState { Normal, FullScreen, Collapsed }
    public enum TimeMode { Elapsed, ElapsedSeconds, Remaining, RemainingSeconds }

    public enum VisualStudioVersion { VS2005, VS2008 }
}
