/*
 * Binds a Size-valued property, identified by an integer key, to an IMcDictionary by handing the
 * base class two delegates: one tries to read the size and one writes it.
 */
using System.Drawing;
using GARTARO.ModelCoreWrapper;

namespace ALLATO.Core.CrossPlatformWrapping
{
  class McPropertyDrawingSize : McPropertyGenericBase<Size>
  {
    public McPropertyDrawingSize(int argPropertyEnumName )
      : base(argPropertyEnumName,
        (IMcDictionary l, int e, out Size r) =>
        {
          return l.TryGetDrawingSize(e, out r);
        },
        (IMcDictionary l, int e, Size v) =>
        {
          l.SetDrawingSize(e, v);
        } )
    {
    }

  }
}
