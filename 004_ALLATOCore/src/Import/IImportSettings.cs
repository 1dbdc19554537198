using System;
using System.ComponentModel;
using GARTARO.ModelCoreWrapper;
using ALLATO.Core.Interfaces;
using ALLATO.Core.ModelEntities;
using ALLATO.Core.Package;
using ALLATO.Core.StylesSupport;
using ALLATO.Framework.Collections;
using ALLATO.ModelEntities;

namespace ALLATO.Core.Import;

public interface IImportSettings
{
    /// <summary>
    /// Declares its own PropertyChanged event instead of inheriting INotifyPropertyChanged.
    /// </summary>
    event PropertyChangedEventHandler PropertyChanged;
    string FromFolder { get; set; }
    bool IncludeSubFolders { get; set; }
    string ToFolder { get; set; }
    ImportFolderType ToFolderType { get; set; }
    ImportToWhichAlbum ToAlbum { get; set; }
    string BackupFolder { get; set; }
    SubfolderCreationMethod SubfolderCreation { get; set; }
    string SubfolderName { get; set; }
    string TokenBasedSubfolder { get; set; }
    string Copyright { get; set; }
    string Caption { get; set; }
    bool EjectSourceMedia { get; set; }
    bool BackUpEnabled { get; set; }
    bool AlwaysShowFromFolder { get; set; }
    ImportOpenFolderBehaviour OpenFolderBehavior { get; set; }

    bool AutoAdjust { get; set; }
    CoProcessingEngine ProcessingEngineToUse { get; }

    PackagingOption ImportToPackage { get; }
    bool DisableDefaultLensCorrection { get; }
    
    SerializableDictionary<string, float> CropAspectRatios { get; }
    
    bool IncludeAdjustments { get; set; }
    
    /// <summary>
    /// UUIDs of the styles to import. 
    /// </summary>
    string StyleUUIDs { get; set; }

    IStyleInLibrary[] Styles { get; set; }
    
    /// <summary>
    /// The document is reached through a get and set method pair instead of a property.
    /// </summary>
    IBriviVelDocument GetDocument();
    void SetDocument(IBriviVelDocument argDocument);
    DateTime ImportTime { get; set; }
    
    string BackupPath { get; }

    bool IgnoreDuplicates { get; set; }
}
