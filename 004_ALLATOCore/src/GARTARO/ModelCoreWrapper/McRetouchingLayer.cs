namespace GARTARO.ModelCoreWrapper
{
    /// <summary>
    /// The model dictionary of a retouching layer: its face and its retouching amounts and masks.
    /// </summary>
    public class McRetouchingLayer : McDictionary
    {
        public McRetouchingLayer()
        {
        }

        public McRetouchingLayer(McRetouchingLayer argSource)
            : base(argSource)
        {
        }

        public McRetouchingLayer DeepCopy()
        {
            return new McRetouchingLayer(this);
        }
    }
}
