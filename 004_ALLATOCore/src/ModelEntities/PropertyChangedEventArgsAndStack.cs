/*
 * Adds to a property-change notification the images stack it concerns. Only the property name is
 * copied from the given arguments, which must not be null.
 */
using System.ComponentModel;
using GARTARO.ResharperAnnotations;
namespace ALLATO.Core.ModelEntities
{
    public class PropertyChangedEventArgsAndStack : PropertyChangedEventArgs
    {
        public IImagesStack Stack { get; }
        public PropertyChangedEventArgsAndStack(IImagesStack argStack, [NotNullAttribute]PropertyChangedEventArgs argPropertyChangedEventArgs)
            : base(argPropertyChangedEventArgs.PropertyName)
        {
            this.Stack = argStack;
        }
    }
}
