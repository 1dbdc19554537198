using System;
using System.Windows.Media;

namespace ALLATO.Framework;

/// <transl><cs>
/// <summary>
/// See IActivity interface documentation
/// </summary>
/// </cs></transl>
public enum ActivityState
{
	/// <transl><cs>
	/// <summary>
	/// Activity isn't running
	/// </summary>
	/// </cs></transl>
	Created,

	/// <transl><cs>
	/// <summary>
	/// Activity is running
	/// </summary>
	/// </cs></transl>
	Running,

	/// <transl><cs>
	/// <summary>
	/// Cancel requested
	/// </summary>
	/// </cs></transl>
	IsCanceling,

	/// <transl><cs>
	/// <summary>
	/// Activity has been cancelled
	/// </summary>
	/// </cs></transl>
	Cancelled,

	/// <transl><cs>
	/// <summary>
	/// Activity ran and was completed.
	/// </summary>
	/// </cs></transl>
	Stopped
}

public interface IActivity
{
	long TotalSteps { get; set; }
	double CurrentStep { get; set; }
	/// <summary>
	/// False for work whose length is unknown; see IsIndeterminate.
	/// </summary>
	bool IsDefined { get; }
	bool IsCancelled { get; }
	bool NotCancelledOnShutdown { get; }
	bool InsertDetailsBelow { get; set; }
	string Id { get; }
	string[] DisplayNames { get; }
	event EventHandler<ActivityProgressStateEventArgs> NotifyActivityProgress;
	event EventHandler<ActivityProgressStateEventArgs> ActivityStateChanged;
	bool AutoShow { get; set; }
	double Progress { get; }
	bool CanCancel { get; set; }
	ActivityState State { get; }
	bool IsIndeterminate { get; }
	void Start();
	void Stop();
	void Cancel();
	void Reset();
	/// <summary>
	/// TotalSteps is a long and CurrentStep a double, so a step can be fractional.
	/// </summary>
	void SetProgress(double argCurrentStep, long argTotalSteps, bool argIsDefined, TimeSpan argTimeleft);
	void SetProgress(double argCurrentStep, long argTotalSteps, bool argIsDefined);
	void SetProgress(double argCurrentStep, long argTotalSteps);
	string Detail { get; set; }
	TimeSpan TimeLeft { get; set; }
	bool AutoStop { get; set; }
	void ChangeDisplayName(string argDisplayName);
	void ChangePrimaryDisplayName(string argDisplayName);

	void ChangeIcon(object argIcon);
}

/// <transl><cs>
/// <summary>
/// The sides the resize can handle: compass directions.
/// </summary>
/// </cs></transl>
public enum CornerAndEdgeResizeMode
{
	ResizeN,
	ResizeNe,
	ResizeE,
	ResizeSe,
	ResizeS,
	ResizeSw,
	ResizeW,
	ResizeNw
}
