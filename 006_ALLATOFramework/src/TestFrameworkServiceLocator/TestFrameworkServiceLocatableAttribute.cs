/*
 * Marks a class, at most once and without passing to subclasses, with two flags stored in internal
 * fields. By default the registration notice is off and auto registration is on.
 */
using System;

namespace ALLATO.Framework.TestFrameworkServiceLocator
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public class TestFrameworkServiceLocatableAttribute : Attribute
    {
        internal bool m_notifyUponRegistration;
        internal bool m_allowAutoRegistration;
        public TestFrameworkServiceLocatableAttribute(bool notifyUponRegistration = false, bool allowAutoRegistration = true)
        {
            m_notifyUponRegistration = notifyUponRegistration;
            m_allowAutoRegistration = allowAutoRegistration;
        }
    }
}
