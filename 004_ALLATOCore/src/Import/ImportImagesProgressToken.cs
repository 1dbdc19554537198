namespace ALLATO.Core.Import;

using ALLATO.Framework;

/// <summary>Tracks the progress of the image import</summary>
public class ImportImagesProgressToken : OperationProgressToken
{
    private readonly IImportImagesProgressSink m_owner;

    /// <summary>Initializes a new instance of the <see cref="ImportImagesProgressToken"/> class.</summary>
    /// <param name="argOwner">Owner</param>
    public ImportImagesProgressToken(IImportImagesProgressSink argOwner)
    : base(true)
    {
        m_owner = argOwner;
    }

    protected override void OnProgressChanged()
    {
        base.OnProgressChanged();

        // Each progress change is pushed straight to the owner, on whatever thread raised it.
        m_owner.OnImportProgressChanged(this.FinishedSteps, this.TotalSteps, this.TotalProgress, this.IsDefined);
    }
}
