/*
 * Contract exposing shutdown and initialization events, and lookup of objects by name.
 */
using System;

namespace ALLATO
{
    public interface IEnvironment
    {
        event EventHandler BeforeShutdown;
        event EventHandler AfterInitialization;
        object GetObject(string name);
    }
}
