/*
 * Immutable message reporting that a named property changed on a primary variant; the property
 * name serves as its message key.
 */
namespace ALLATO.Core.Messaging.ModelMessages
{
	using ALLATO.Framework.Messaging;

	public sealed class PrimaryVariantPropertyChangedMessage : IKeyedMessage
    {
		public PrimaryVariantPropertyChangedMessage( IVariant argVariant, string argPropertyName )
		{
			this.Variant = argVariant;
			PropertyName = argPropertyName;
		}

		public IVariant Variant { get; }

		public string PropertyName { get; }

		object IKeyedMessage.Key => this.PropertyName;
	}
}
