/*
 * Keeps a string array of color profile paths in step with an ordered chain of path sources. The
 * constructor copies each source's current path into the array and subscribes to the sources that
 * raise PropertyChanged. When one of them reports a ColorProfilePath change, the whole array is
 * refreshed in place and the optional callback runs. Dispose detaches those handlers, and no
 * further refreshes happen after that.
 */
using GARTARO.ResharperAnnotations;

using ALLATO.Framework;

using System;
using System.ComponentModel;

namespace ALLATO.Common.ColorProfiles
{
    public sealed class ColorProfilesMonitor : IDisposable, IColorProfilesMonitor
    {
        /// <summary>
        /// Sources in the caller's order, so index i here matches index i in m_colorProfilePaths;
        /// Dispose sets this to null.
        /// </summary>
        [NotNull]
        private IColorProfilePath[] m_colorProfilePathsChain;

        [NotNull]
        private readonly string[] m_colorProfilePaths;

        public ColorProfilesMonitor(params IColorProfilePath[] argColorProfilePathChain)
            : this(null, argColorProfilePathChain)
        {
            
        }

        public ColorProfilesMonitor(Action argOnChangeCallback, params IColorProfilePath[] argColorProfilePathChain)
        {
            OnChangeCallback = argOnChangeCallback;

            m_colorProfilePathsChain = argColorProfilePathChain;

            // A null or empty chain gives an empty path array and no subscriptions.
            if (m_colorProfilePathsChain != null && m_colorProfilePathsChain.Length > 0)
            {
                m_colorProfilePaths = new string[m_colorProfilePathsChain.Length];

                for (var i = 0; i < m_colorProfilePathsChain.Length; i++)
                {
                    var profilePath = m_colorProfilePathsChain[i];

                    m_colorProfilePaths[i] = profilePath.ColorProfilePath;

                    if (profilePath is INotifyPropertyChanged notifyPropertyChanged)
                    {
                        notifyPropertyChanged.PropertyChanged += OnColorProfilePathChanged;
                    }
                }
            }
            else
            {
                m_colorProfilePaths = Array.Empty<string>();
            }
        }

        public Action OnChangeCallback { get; set; }

        /// <summary>
        /// Returns the live array rather than a copy, so a caller holding it sees later refreshes.
        /// </summary>
        public string[] ColorProfilePaths => m_colorProfilePaths;

        /// <summary>
        /// Rereads every source, not only the sender, so the array stays aligned with the chain. A
        /// notification naming any other property, or carrying a null name, is ignored.
        /// </summary>
        private void OnColorProfilePathChanged(object argSender, PropertyChangedEventArgs argEvntArgs)
        {
            if (argEvntArgs.PropertyName != nameof(IColorProfilePath.ColorProfilePath))
            {
                return;
            }

            for (int i = 0; i < m_colorProfilePathsChain.Length; i++)
            {
                m_colorProfilePaths[i] = m_colorProfilePathsChain[i].ColorProfilePath;
            }

            OnChangeCallback?.Invoke();
        }

        public void Dispose()
        {
            // A second call returns here, so Dispose can run more than once.
            if (m_colorProfilePathsChain == null)
            {
                return;
            }

            foreach (var profilePath in m_colorProfilePathsChain)
            {
                if (profilePath is INotifyPropertyChanged notifyPropertyChanged)
                {
                    notifyPropertyChanged.PropertyChanged -= OnColorProfilePathChanged;
                }
            }

            m_colorProfilePathsChain = null;
        }
    }
}
