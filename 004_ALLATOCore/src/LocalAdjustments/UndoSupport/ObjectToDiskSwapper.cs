using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using ALLATO.Framework;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Core.LocalAdjustments.UndoSupport
{
	/// <summary>
	/// A concrete implementation of <see cref="IObjectToDiskSwapper{T}" />
	/// </summary>
	/// <typeparam name="T">The type of the serializable object.</typeparam>
	internal sealed class ObjectToDiskSwapper<T> : Disposable, IObjectToDiskSwapper<T> where T : class, ISerializable
	{
		[NotNull]
		private readonly CreateTempFile m_createTempFile;

		[NotNull]
		private readonly object m_sync = new object();

		private bool m_isSerialized;
		private string m_tempFilename;
		[CanBeNull] private T m_value;

		/// <summary>
		/// Initializes a new instance of the <see cref="ObjectToDiskSwapper{T}" /> class.
		/// </summary>
		/// <param name="argCreateTempFile">The temp file creation function.</param>
		/// <param name="argValue">The to be serialized object.</param>
		public ObjectToDiskSwapper([NotNull] CreateTempFile argCreateTempFile, [NotNull] T argValue)
		{
			m_createTempFile = argCreateTempFile;
			m_value = argValue;
		}

		/// <inheritdoc />
		public bool IsSwappedToDisk => m_isSerialized;

		/// <inheritdoc />
		public bool TryGetValue(out T argResult)
		{
			lock (m_sync)
			{
				if (!m_isSerialized)
				{
					argResult = m_value;

					return true;
				}

				return TryReadBackFromDisk(out argResult);
			}
		}

		/// <inheritdoc />
		public bool TrySwapToDisk()
		{
			lock (m_sync)
			{
				if (m_isSerialized)
				{
					return true;
				}

				try
				{
					if (m_tempFilename == null)
					{
						// The temp file is created once and reused if a later swap happens after a
						// failed one.
						m_tempFilename = m_createTempFile();
					}

					using (var s = File.OpenWrite(m_tempFilename))
					{
						var b = new BinaryFormatter();
						// Serialize must finish before the in-memory value is dropped, so a failed
						// write keeps the value.
						b.Serialize(s, m_value);
					}

					m_isSerialized = true;
					// Dropping the reference lets the layer be collected while it lives on disk.
					m_value = null;
				}
				catch (Exception ex)
				{
					// it doesn't seem fatal: we did not manage to save out a layer to disk
					Log.LogLineAndDebugFail("Failed swapping object to disk: " + ex.ToString());
					m_isSerialized = false;
				}

				return m_isSerialized;
			}
		}

		private bool TryReadBackFromDisk(out T readValue)
		{
			lock (m_sync)
			{
				if (m_tempFilename == null)
				{
					Log.LogLineAndDebugFail("Nothing to readback from disk!");
					readValue = null;
					return false;
				}

				try
				{
					using (var s = File.OpenRead(m_tempFilename))
					{
						var b = new BinaryFormatter();
						// A file holding another type yields null but still returns true.
						readValue = b.Deserialize(s) as T;
					}
				}
				catch (Exception ex)
				{
					// it doesn't seem fatal: we did not manage to convert the result of serialized respective serializable type
					Log.LogLineAndDebugFail("Failed readback from disk! : " + ex.ToString());
					readValue = null;
					return false;
				}
				return true;
			}
		}

		/// <inheritdoc />
		protected override void ReleaseUnmanagedResources()
		{
			// Disposing deletes the swap file, so a swapped value cannot be read back afterwards.
			if (!string.IsNullOrEmpty(m_tempFilename))
			{
				// There could be exceptions for multiple reasons: The file not exisiting
				// or access failed (probably permissions/dir-in-use).
				try
				{
					if (File.Exists(m_tempFilename))
					{
						File.Delete(m_tempFilename);
					}
				}
				catch
				{
					Log.LogLineAndDebugFail("Could not clean up temp file after swapping out object");
				}
			}

			base.ReleaseUnmanagedResources();
		}
	}
}
