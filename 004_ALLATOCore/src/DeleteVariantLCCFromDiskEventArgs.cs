/*
 * Carries an image and a variant as event data; the constructor sets both, and they are read-only
 * afterwards.
 */
using System;

namespace ALLATO.Core
{
	public class DeleteVariantLCCFromDiskEventArgs : EventArgs {
		public DeleteVariantLCCFromDiskEventArgs(ICoreImage argImage, ICoreVariant argVariant) {
			Image = argImage;
			Variant = argVariant;
		}
		public ICoreImage Image { get; private set; }
		public ICoreVariant Variant { get; private set; }
	}
}
