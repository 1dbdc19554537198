/*
 * Holds the AI crop settings of a reference as fields that Newtonsoft.Json serializes directly, so
 * the field names are the JSON keys. Points and sizes come in as the double-based System.Windows
 * types and are stored and returned as the float-based System.Drawing types, so a getter's result
 * cannot be passed straight back into its setter.
 */
using System.Drawing;
using Newtonsoft.Json;

namespace GARTARO.ModelCoreWrapper
{
    /// <summary>
    /// The AI crop a preset carries: the composition method, alignment and sizing mode, the aspect
    /// ratio with its name, and the anchor point and subject of the reference crop.
    /// </summary>
    [JsonObject(MemberSerialization.Fields)]
    public class McAICropReference
    {
        /// <summary>
        /// Method and sizing mode are kept as raw ints; nothing here limits them to known values.
        /// </summary>
        private int m_method;
        private double m_alignmentX;
        private double m_alignmentY;
        private int m_sizingMode;
        private string m_aspectRatioName;
        private float m_aspectRatio;
        private PointF m_anchorPoint;
        private PointF m_subjectCenter;
        private SizeF m_subjectSize;

        public int GetMethod() => m_method;
        public void SetMethod(int argValue) => m_method = argValue;

        public double GetAlignmentX() => m_alignmentX;
        public void SetAlignmentX(double argValue) => m_alignmentX = argValue;

        public double GetAlignmentY() => m_alignmentY;
        public void SetAlignmentY(double argValue) => m_alignmentY = argValue;

        public int GetSizingMode() => m_sizingMode;
        public void SetSizingMode(int argValue) => m_sizingMode = argValue;

        public string GetAspectRatioName() => m_aspectRatioName;
        public void SetAspectRatioName(string argValue) => m_aspectRatioName = argValue;

        public float GetAspectRatio() => m_aspectRatio;
        public void SetAspectRatio(float argValue) => m_aspectRatio = argValue;

        public PointF GetAnchorPoint() => m_anchorPoint;
        /// <summary>
        /// Casting each double to float keeps about seven significant digits, e.g. an X of
        /// 0.123456789 is stored as roughly 0.12345679.
        /// </summary>
        public void SetAnchorPoint(System.Windows.Point argValue) => m_anchorPoint = new PointF((float)argValue.X, (float)argValue.Y);

        public PointF GetSubjectCenter() => m_subjectCenter;
        public void SetSubjectCenter(System.Windows.Point argValue) => m_subjectCenter = new PointF((float)argValue.X, (float)argValue.Y);

        public SizeF GetSubjectSize() => m_subjectSize;
        /// <summary>
        /// Width and Height are narrowed to float in the same way as the points.
        /// </summary>
        public void SetSubjectSize(System.Windows.Size argValue) => m_subjectSize = new SizeF((float)argValue.Width, (float)argValue.Height);
    }
}
