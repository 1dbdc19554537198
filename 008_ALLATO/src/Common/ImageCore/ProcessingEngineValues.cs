/*
 * Tells whether a processing engine value is newer than this build's current engine by comparing
 * the enum's integer values.
 */
using System.Runtime.CompilerServices;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Common.ImageCore
{
    public static class ProcessingEngineValues
    {
        public const ProcessingEngine CurrentVersionEngine = ProcessingEngine.current;
        public static bool IsProcessEngineFromFutureVersion(ProcessingEngine engine)
        {
            return (int) CurrentVersionEngine < (int) engine;
        }
    }
}
