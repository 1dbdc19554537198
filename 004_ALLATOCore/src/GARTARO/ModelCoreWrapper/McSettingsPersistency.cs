// Stand-in for the model engine's reading and writing of settings files (variant settings, brush
// styles, styles with layers): the file format is the engine's own. This writes and reads an XML
// form of the same content (see McSettingsXml); it reads only what it wrote.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace GARTARO.ModelCoreWrapper
{
    /// <summary>
    /// Writes and reads settings text as XML documents whose root element names the kind: Settings,
    /// BrushStyle or Style. Each Write method has a Read or Load counterpart that expects exactly
    /// the element names it writes. Values go through McSettingsXml, and every reader starts with
    /// Parse, so malformed or foreign text ends as a FormatException.
    /// </summary>
    public static class McSettingsPersistency
    {
        /// <summary>
        /// An image's settings file: the image values and each variant's settings.
        /// </summary>
        public static void WriteToString(out string argOutput, McImage argImage, McVariantManagedHandle[] argVariants, string argApplication)
        {
            // A null image is written as an empty Image element, so the file always has one;
            // reading it back gives an McImage with no values set.
            var root = new XElement("Settings", new XAttribute("App", argApplication ?? string.Empty),
                                    McSettingsXml.WriteDictionary("Image", argImage ?? new McImage()));
            // A null variant array writes a file with no Variant elements, which reads back as an
            // empty array, not null.
            foreach (var variant in argVariants ?? new McVariantManagedHandle[0])
            {
                root.Add(WriteVariant(variant));
            }
            argOutput = root.ToString();
        }

        /// <summary>
        /// Reads what <see cref="WriteToString"/> wrote; throws a FormatException naming
        /// argFileName when the text is not such a file.
        /// </summary>
        public static void ReadFromString(string argContent, string argFileName, out McImage argImage, out McVariantManagedHandle[] argVariants)
        {
            var root = Parse(argContent, argFileName, "Settings");
            argImage = McSettingsXml.ReadDictionary(root.Element("Image"), new McImage());
            // Variants come back in document order, each as a new handle built by ReadVariant.
            argVariants = root.Elements("Variant").Select(ReadVariant).ToArray();
        }

        public static void WriteBrushStyleToString(McVariantLayer argLayer, out string argOutput)
        {
            // Through WriteDictionary the Layer element also holds the layer's LCC and ICC
            // profiles; a null layer writes an empty Layer element.
            argOutput = new XElement("BrushStyle", McSettingsXml.WriteDictionary("Layer", argLayer ?? new McVariantLayer())).ToString();
        }

        public static void LoadBrushStyleFromString(string argContent, string argFileName, out McVariantLayer argLayer)
        {
            var root = Parse(argContent, argFileName, "BrushStyle");
            argLayer = McSettingsXml.ReadDictionary(root.Element("Layer"), new McVariantLayer());
        }

        public static void WriteStyleWithLayersToString(McStyle argStyle, out string argOutput)
        {
            var root = new XElement("Style", McSettingsXml.WriteDictionary("Layer", argStyle.GetAdjustmentsValues()));
            var layers = new XElement("LALayers");
            var lalayers = argStyle.GetLALayers();
            var masks = argStyle.GetMaskDescriptors();
            // Layer i gets a Masks child with the JSON of descriptor entry i. GetMcMaskDescriptors
            // gives an empty array for a layer without an entry, so every layer has Masks, at
            // least "[]". ReadDictionary reads only E, LCC and ICC children, so Masks does not
            // disturb reading the layer back.
            for (int i = 0; i < lalayers.Length(); i++)
            {
                var layer = McSettingsXml.WriteDictionary("Layer", lalayers.GetItem(i));
                layer.Add(new XElement("Masks", McSettingsXml.ToJson(masks.GetMcMaskDescriptors(i))));
                layers.Add(layer);
            }
            root.Add(layers);

            // Smart adjustments, AI crop and AI colour grading are written only when present, so
            // the loader checks for each element.
            var smartAdjustments = argStyle.GetSmartAdjustments();
            if (smartAdjustments != null)
                root.Add(new XElement("SmartAdjustments", Convert.ToBase64String(smartAdjustments.GetAdjustmentsDescription())));
            if (argStyle.GetAICropReference() != null)
                root.Add(new XElement("AICrop", McSettingsXml.ToJson(argStyle.GetAICropReference())));
            if (argStyle.GetAIColorGradingReference() != null)
                root.Add(new XElement("AIColorGrading", McSettingsXml.ToJson(argStyle.GetAIColorGradingReference())));
            argOutput = root.ToString();
        }

        public static void LoadStyleWithLayersFromString(string argContent, string argFileName, out McStyle argStyle)
        {
            var root = Parse(argContent, argFileName, "Style");
            argStyle = new McStyle();
            argStyle.SetAdjustmentsValues(McSettingsXml.ReadDictionary(root.Element("Layer"), new McVariantLayer()));

            var lalayers = new McLocalAdjustmentsList();
            var masks = new McMaskDescriptorList();
            // One index feeds both lists, so descriptor entry i is inserted at the same position
            // as layer i, keeping the pairing GetMcMaskDescriptors relies on.
            int index = 0;
            foreach (var layer in root.Element("LALayers")?.Elements("Layer") ?? Enumerable.Empty<XElement>())
            {
                lalayers.InsertLayer(index, McSettingsXml.ReadDictionary(layer, new McLocalAdjustmentsLayer()));
                // A layer without Masks gets an empty descriptor array, the same as one written
                // with no descriptors.
                var maskText = layer.Element("Masks")?.Value;
                masks.InsertDescriptors(index, maskText == null ? new McMaskDescriptor[0] : McSettingsXml.FromJson<McMaskDescriptor[]>(maskText));
                index++;
            }
            argStyle.SetLALayers(lalayers);
            argStyle.SetMaskDescriptors(masks);

            var smartAdjustments = root.Element("SmartAdjustments");
            if (smartAdjustments != null)
                argStyle.SetSmartAdjustments(new McSmartAdjustments(Convert.FromBase64String(smartAdjustments.Value)));
            var aiCrop = root.Element("AICrop");
            if (aiCrop != null)
                argStyle.SetAICropReference(McSettingsXml.FromJson<McAICropReference>(aiCrop.Value));
            var aiColorGrading = root.Element("AIColorGrading");
            if (aiColorGrading != null)
                argStyle.SetAIColorGradeReference(McSettingsXml.FromJson<McAIColorGradingReference>(aiColorGrading.Value));
        }

        /// <summary>
        /// A variant is its own values plus three lists (local adjustment layers, retouching
        /// layers, styles), each written by WriteList as its own element.
        /// </summary>
        private static XElement WriteVariant(McVariantManagedHandle argVariant)
        {
            var element = new XElement("Variant", McSettingsXml.WriteDictionary("Layer", argVariant.Layer));
            element.Add(WriteList("LALayers", argVariant.GetLALayers()));
            element.Add(WriteList("RetLayers", argVariant.GetRetLayers()));
            element.Add(WriteList("Styles", argVariant.GetStyles()));
            return element;
        }

        private static McVariantManagedHandle ReadVariant(XElement argElement)
        {
            // A missing list element reads as an empty list, since ReadList then adds nothing to
            // the new list it is given.
            var variant = new McVariantManagedHandle(McSettingsXml.ReadDictionary(argElement.Element("Layer"), new McVariantLayer()));
            variant.SetLALayers(ReadList(argElement.Element("LALayers"), new McLocalAdjustmentsList()));
            variant.SetRetLayers(ReadList(argElement.Element("RetLayers"), new McRetouchingLayerList()));
            variant.SetStyles(ReadList(argElement.Element("Styles"), new McStyleList()));
            return variant;
        }

        private static XElement WriteList<T>(string argName, McLayerList<T> argList) where T : McDictionary
        {
            var element = new XElement(argName);
            for (int i = 0; i < argList.Length(); i++)
            {
                element.Add(McSettingsXml.WriteDictionary("Layer", argList.GetItem(i)));
            }
            return element;
        }

        /// <summary>
        /// Layers are inserted at increasing indexes, so the list keeps the written order; each
        /// starts as a fresh T, which the new() constraint allows.
        /// </summary>
        private static TList ReadList<TList, T>(XElement argElement, TList argList) where TList : McLayerList<T> where T : McDictionary, new()
        {
            int index = 0;
            foreach (var layer in argElement?.Elements("Layer") ?? Enumerable.Empty<XElement>())
            {
                argList.InsertLayer(index++, McSettingsXml.ReadDictionary(layer, new T()));
            }
            return argList;
        }

        /// <summary>
        /// These overloads fix both type arguments of the generic ReadList, since C# cannot infer T
        /// from the constraint on TList alone.
        /// </summary>
        private static McLocalAdjustmentsList ReadList(XElement argElement, McLocalAdjustmentsList argList) => ReadList<McLocalAdjustmentsList, McLocalAdjustmentsLayer>(argElement, argList);

        private static McRetouchingLayerList ReadList(XElement argElement, McRetouchingLayerList argList) => ReadList<McRetouchingLayerList, McRetouchingLayer>(argElement, argList);

        private static McStyleList ReadList(XElement argElement, McStyleList argList) => ReadList<McStyleList, McVariantLayer>(argElement, argList);

        /// <summary>
        /// Also used by McRecipePersistency. Null content is parsed as empty text, which is not
        /// XML, so it too ends as a FormatException naming argFileName, with the XmlException kept
        /// as inner exception.
        /// </summary>
        internal static XElement Parse(string argContent, string argFileName, string argRootName)
        {
            XElement root;
            try
            {
                root = XElement.Parse(argContent ?? string.Empty);
            }
            catch (System.Xml.XmlException e)
            {
                throw new FormatException("Settings of " + argFileName + " cannot be read: " + e.Message, e);
            }
            // The comparison includes the XML namespace, so a root with the right local name but
            // in a namespace is rejected.
            if (root.Name != argRootName)
                throw new FormatException("Settings of " + argFileName + " are no " + argRootName + " settings.");
            return root;
        }
    }
}
