/*
 * Translates processing-engine values between the app's CoProcessingEngine enum and the image
 * core's ProcessingEngine through one two-way table, and derives engine lists from it. Forward
 * lookups go through TryTranslateAppProcEngineToICProcEngine, which logs unknown values and
 * substitutes the current engine, and the throwing variants build on the same table. The static
 * fields initialize in declaration order, so the table must stay above CurrentVersionEngine and
 * FutureEngines, which both look values up in it.
 */
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using ALLATO.Framework;
using ALLATO.Framework.Collections;
using ALLATO.ImageCoreWrapper.ImageCore;
using GARTARO.ModelCoreWrapper;
using PProcessingEngine = ALLATO.Common.ImageCore.ProcessingEngine;

namespace ALLATO.Core;

public static class ProcessingEngineHelper
{
	/// <summary>
	/// Each pair links same-named members of the two enums; a member absent here cannot be
	/// translated in either direction.
	/// </summary>
	public static readonly BidirectionalDictionary<CoProcessingEngine, PProcessingEngine>
		m_coEngineToIcEngine = new()
		{
			{ CoProcessingEngine.engine1, PProcessingEngine.engine1 },
			{ CoProcessingEngine.engine2, PProcessingEngine.engine2 },
			{ CoProcessingEngine.engine3, PProcessingEngine.engine3 },
			{ CoProcessingEngine.engine4, PProcessingEngine.engine4 },
			{ CoProcessingEngine.engine5, PProcessingEngine.engine5 },
			{ CoProcessingEngine.engine6, PProcessingEngine.engine6 },
			{ CoProcessingEngine.engine7, PProcessingEngine.engine7 },
			{ CoProcessingEngine.engine8, PProcessingEngine.engine8 },
			{ CoProcessingEngine.engine9, PProcessingEngine.engine9 },
			{ CoProcessingEngine.engine600, PProcessingEngine.engine600 },
			{ CoProcessingEngine.engine700, PProcessingEngine.engine700 },
			{ CoProcessingEngine.engine800, PProcessingEngine.engine800 },
			{ CoProcessingEngine.engine900, PProcessingEngine.engine900 },
			{ CoProcessingEngine.engine1000, PProcessingEngine.engine1000 },
			{ CoProcessingEngine.engine1100, PProcessingEngine.engine1100 },
			{ CoProcessingEngine.engine1200, PProcessingEngine.engine1200 },
			{ CoProcessingEngine.current, PProcessingEngine.current },
			{ CoProcessingEngine.engine2400, PProcessingEngine.engine2400 },
		};

	/// <summary>
	/// Reverse lookup that, by the table, yields CoProcessingEngine.current; removing that pairing
	/// makes type initialization throw.
	/// </summary>
	public static readonly CoProcessingEngine CurrentVersionEngine =
		TranslateICProcEngineToAppProcEngine(PProcessingEngine.current);

	public static readonly CoProcessingEngine[] SupportedEngines =
	[
		CoProcessingEngine.current,
		CoProcessingEngine.engine1200,
		CoProcessingEngine.engine1100,
		CoProcessingEngine.engine1000,
		CoProcessingEngine.engine900,
		CoProcessingEngine.engine800
	];

	/// <summary>
	/// Scans every CoProcessingEngine value; each one missing from the table writes a log line here
	/// and is excluded.
	/// </summary>
	public static readonly CoProcessingEngine[] FutureEngines =
		Enum.GetValues(typeof(CoProcessingEngine)).Cast<CoProcessingEngine>().Where(IsProcessEngineFromFutureVersion).ToArray();

	public static bool IsProcessEngineFromFutureVersion(CoProcessingEngine argEngine)
	{
		// Short-circuits on unknown engines, so only mapped values reach the image core's
		// future-version check.
		return argEngine.TryTranslateAppProcEngineToICProcEngine(out var icEngine,
			nameof(IsProcessEngineFromFutureVersion)) && ALLATO.Common.ImageCore.ProcessingEngineValues.IsProcessEngineFromFutureVersion(icEngine);
	}

	public static CoProcessingEngine TranslateICProcEngineToAppProcEngine(this PProcessingEngine argProcessingEngine)
	{
		if (m_coEngineToIcEngine.TryGetByValue(argProcessingEngine, out var res))
		{
			return res;
		}

		throw new ArgumentException($"ProcessingEngineToCoProcessingEngine: No such enum value",
			nameof(argProcessingEngine));
	}

	public static bool TryTranslateAppProcEngineToICProcEngine(
		this CoProcessingEngine argProcessingEngine,
		[MaybeNullWhen(false), NotNullWhen(true)]
		out PProcessingEngine argIcProcessingEngine,
		[CallerMemberName] string? argCaller = null)
	{
		if (m_coEngineToIcEngine.TryGetByKey(argProcessingEngine, out argIcProcessingEngine!))
		{
			return true;
		}

		// argCaller comes from CallerMemberName unless passed explicitly, so the log names the
		// member that asked.
		Log.LogLineApplication($"Encountered unknown processing engine. " +
		                       $"Value: '{(int)argProcessingEngine}' Name: '{argProcessingEngine}' Caller: '{argCaller}'");

		// A caller that ignores the false result proceeds with the current engine.
		argIcProcessingEngine = PProcessingEngine.current;
		return false;
	}

	public static PProcessingEngine TranslateAppProcEngineToICProcEngine(
		this CoProcessingEngine argProcessingEngine)
	{
		// The Try call has already logged the unknown value before this throws.
		if (argProcessingEngine.TryTranslateAppProcEngineToICProcEngine(out PProcessingEngine value))
		{
			return value;
		}

		throw new ArgumentException($"CoProcessingEngineToProcessingEngine: No such enum value",
			nameof(argProcessingEngine));
	}
}
