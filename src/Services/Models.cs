/*
 * Shared enumerations for services: capture and network-traffic states, change kinds, check and
 * finding severities, log levels and update-check results.
 */
namespace Lorvavo.Services;

public enum CaptureState { Off, Starting, Running, NeedsPermission, NoFrames, Failed }

public enum ChangeKind { PowerPlan, WindowsGameMode, ProcessPriority }

public enum CheckStatus { Problem, Warning, Info, Ok }

public enum FindingLevel { Good, Info, Warning, Problem }

public enum LogLevel { Info, Success, Warning, Error }

public enum NetTrafficState { Off, Running, NeedsPermission, Failed }

public enum UpdateCheckState { NotConfigured, UpToDate, Available, Failed }
