/*
 * Lists which mask a layer carries: Subject, Background or Skin, with None as the zero default.
 */
namespace ALLATO.Core.Adjustments
{
	public enum ClipboardCheckBoxMaskInLayerInfo
	{
		None = 0,
		Subject = 1,
		Background = 2,
		Skin = 3
	}
}
