/*
 * Translates an AI crop preset between the application's own model and the McAICropReference
 * object of the model-core wrapper, in both directions. ConvertToMcAICropReference turns the
 * composition type, size priority and anchor point into integer method, alignment and sizing-mode
 * codes. It then reads aspect ratio, anchor, subject center and subject size out of the stored
 * composition handle. SetMcAICropReference reverses the code mapping and puts the geometry into an
 * IC_AutoCropGuides value instead. The three nested enums fix the integer codes that both
 * directions must agree on.
 */
using System.Text.Json.Serialization;
using System.Windows;
using ALLATO.Common;
using ALLATO.Core.AiCore;
using ALLATO.Core.MatchLook;

namespace ALLATO.Core.Presets;

public class AICropPresetModel
{
    /// <summary>
    /// Source of the geometry for ConvertToMcAICropReference; if it or its CroppedCompositionHandle
    /// is null, that conversion returns null.
    /// </summary>
    public AICropComposition AdvancedReferenceCropComposition { get; set; }

    public ImgCore.IC_AutoCropSizePriority SizePriority { get; set; }
    public ImgCore.IC_AnchorPoint AnchorPoint { get; set; }
    public ImgCore.IC_AutoCropCompositionType AutoCropCompositionType { get; set; }
    public ImgCore.IC_AutoCropGuides Guides { get; set; }
    public string RatioName { get; set; }
}

public class AICropReferenceHelper
{
    /// <summary>
    /// Codes sent through SetMethod and read back by GetMethod; 0 decodes as Faces and any other
    /// code as Subject.
    /// </summary>
    public enum McAICropMethod
    {
        Faces = 0,
        Subject = 1,
    }

    /// <summary>
    /// Alignment codes, sent as doubles to SetAlignmentX and SetAlignmentY: Min is the west or
    /// north edge, Max the east or south edge.
    /// </summary>
    public enum McAICropAlignment
    {
        Min = 0,
        Middle = 1,
        Max = 2,
    }

    /// <summary>
    /// On decoding, 0, 1 and 3 map straight back, and 2 or any unknown code becomes FlexibleHeight.
    /// </summary>
    public enum McAICropSizingMode
    {
        AutoFit = 0,
        FlexibleWidth = 1,
        FlexibleHeight = 2,
        FixedMargins = 3,
    }

    public static GARTARO.ModelCoreWrapper.McAICropReference ConvertToMcAICropReference(AICropPresetModel argAICropModel)
    {
        var cropCompositionHandle = argAICropModel.AdvancedReferenceCropComposition?.CroppedCompositionHandle;
        if (cropCompositionHandle == null)
        {
            return null;
        }

        var aiCropRef = new GARTARO.ModelCoreWrapper.McAICropReference();

        // Every composition type other than Faces is sent as Subject, so a round trip keeps only
        // Faces and Subject.
        var method = argAICropModel.AutoCropCompositionType == ImgCore.IC_AutoCropCompositionType.Faces ? McAICropMethod.Faces : McAICropMethod.Subject;
        aiCropRef.SetMethod((int)method);

        // Both axes default to Middle, and only the axis left flexible by the size priority
        // follows the anchor. For example, FlexibleWidth with apW gives X = Min (0) and Y = Middle
        // (1). An anchor off that axis, such as apN under FlexibleWidth, leaves Middle.
        var xAlignment = McAICropAlignment.Middle;
        var yAlignment = McAICropAlignment.Middle;

        switch (argAICropModel.SizePriority)
        {
            case ImgCore.IC_AutoCropSizePriority.FlexibleWidth:
                xAlignment = argAICropModel.AnchorPoint switch
                {
                    ImgCore.IC_AnchorPoint.apCenter => McAICropAlignment.Middle,
                    ImgCore.IC_AnchorPoint.apW => McAICropAlignment.Min,
                    ImgCore.IC_AnchorPoint.apE => McAICropAlignment.Max,
                    _ => xAlignment
                };
                break;
            case ImgCore.IC_AutoCropSizePriority.FlexibleHeight:
                yAlignment = argAICropModel.AnchorPoint switch
                {
                    ImgCore.IC_AnchorPoint.apN => McAICropAlignment.Min,
                    ImgCore.IC_AnchorPoint.apCenter => McAICropAlignment.Middle,
                    ImgCore.IC_AnchorPoint.apS => McAICropAlignment.Max,
                    _ => yAlignment
                };
                break;
        }

        aiCropRef.SetAlignmentX((double)xAlignment);
        aiCropRef.SetAlignmentY((double)yAlignment);

        // Any size priority not listed is sent as FlexibleHeight.
        var sizingMode = argAICropModel.SizePriority switch
        {
            ImgCore.IC_AutoCropSizePriority.AutoFit => McAICropSizingMode.AutoFit,
            ImgCore.IC_AutoCropSizePriority.FlexibleWidth => McAICropSizingMode.FlexibleWidth,
            ImgCore.IC_AutoCropSizePriority.FixedMargins => McAICropSizingMode.FixedMargins,
            _ => McAICropSizingMode.FlexibleHeight
        };
        aiCropRef.SetSizingMode((int)sizingMode);

        aiCropRef.SetAspectRatioName(argAICropModel.RatioName);

        // The geometry comes from the stored composition handle, not from the Guides property. It
        // is read with the auto-crop method for the composition type and the current anchor point.
        var autoCropMethod = AICropComposition.GetAutoCropMethodFromAutoCropCompositionType(argAICropModel.AutoCropCompositionType);

        var guides = AICropComposition.ExtractGuides(cropCompositionHandle, autoCropMethod, argAICropModel.AnchorPoint);

        var aspectRatio = guides.aspectRatio;
        aiCropRef.SetAspectRatio(aspectRatio);

        var anchorPoint = new Point(guides.anchorPointX, guides.anchorPointY);
        aiCropRef.SetAnchorPoint(anchorPoint);

        var subjectCenter = new Point(guides.subjectCenterX, guides.subjectCenterY);
        aiCropRef.SetSubjectCenter(subjectCenter);

        var subjectSize = new Size(guides.subjectWidth, guides.subjectHeight);
        aiCropRef.SetSubjectSize(subjectSize);

        return aiCropRef;
    }

    public static AICropPresetModel SetMcAICropReference(GARTARO.ModelCoreWrapper.McAICropReference argMcAiCropReference)
    {
        var aiCropPresetModel = new AICropPresetModel();

        int method = argMcAiCropReference.GetMethod();
        aiCropPresetModel.AutoCropCompositionType = method == 0 ? ImgCore.IC_AutoCropCompositionType.Faces : ImgCore.IC_AutoCropCompositionType.Subject;

        var xAlignment = argMcAiCropReference.GetAlignmentX();
        var yAlignment = argMcAiCropReference.GetAlignmentY();

        // X is checked first: 0 gives apW and 2 gives apE whatever Y holds, and only then does Y
        // pick apN, apS or apCenter. For example X = 1, Y = 2 gives apS. This undoes
        // ConvertToMcAICropReference, which moves at most one axis off Middle.
        aiCropPresetModel.AnchorPoint = xAlignment switch
        {
            0 => ImgCore.IC_AnchorPoint.apW,
            2 => ImgCore.IC_AnchorPoint.apE,
            _ => yAlignment switch
            {
                0 => ImgCore.IC_AnchorPoint.apN,
                2 => ImgCore.IC_AnchorPoint.apS,
                _ => ImgCore.IC_AnchorPoint.apCenter
            }
        };

        int sizingMode = argMcAiCropReference.GetSizingMode();
        aiCropPresetModel.SizePriority = sizingMode switch
        {
            0 => ImgCore.IC_AutoCropSizePriority.AutoFit,
            1 => ImgCore.IC_AutoCropSizePriority.FlexibleWidth,
            3 => ImgCore.IC_AutoCropSizePriority.FixedMargins,
            _ => ImgCore.IC_AutoCropSizePriority.FlexibleHeight
        };

        var ratioName = argMcAiCropReference.GetAspectRatioName();

        aiCropPresetModel.RatioName = ratioName;

        var aspectRatio = argMcAiCropReference.GetAspectRatio();
        var anchorPoint = argMcAiCropReference.GetAnchorPoint();
        var subjectCenter = argMcAiCropReference.GetSubjectCenter();
        var subjectSize = argMcAiCropReference.GetSubjectSize();

        // The geometry is kept as guides, not as a composition handle, so
        // AdvancedReferenceCropComposition stays null on the returned model.
        aiCropPresetModel.Guides = new ImgCore.IC_AutoCropGuides()
        {
            aspectRatio = aspectRatio,

            anchorPointX = anchorPoint.X,
            anchorPointY = anchorPoint.Y,

            subjectCenterX = subjectCenter.X,
            subjectCenterY = subjectCenter.Y,

            subjectWidth = subjectSize.Width,
            subjectHeight = subjectSize.Height,
        };

        return aiCropPresetModel;
    }
}
