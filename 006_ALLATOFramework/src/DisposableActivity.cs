using System;

namespace ALLATO.Framework;

/// <summary>
/// Runs an activity for the length of a using block: started by StartActivity, stopped when
/// disposed.
/// </summary>
public sealed class DisposableActivity : IDisposable
{
	private readonly IActivity m_activity;

	private DisposableActivity(IActivity argActivity)
	{
		m_activity = argActivity;
	}

	public static DisposableActivity StartActivity(IActivity argActivity)
	{
		argActivity?.Start();
		return new DisposableActivity(argActivity);
	}

	public void Dispose()
	{
		m_activity?.Stop();
	}
}
