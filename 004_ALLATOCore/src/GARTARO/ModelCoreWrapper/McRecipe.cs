namespace GARTARO.ModelCoreWrapper
{
    /// <summary>
    /// An output recipe as the model keeps it: its values (file type, size, colour profile, naming,
    /// watermark, ...) by property id.
    /// </summary>
    public class McRecipe : McDictionary
    {
        public McRecipe()
        {
        }

        public McRecipe(McRecipe argSource)
            : base(argSource)
        {
        }

        public McRecipe DeepCopy()
        {
            return new McRecipe(this);
        }
    }
}
