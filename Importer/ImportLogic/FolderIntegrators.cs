/*
 * Each folder system pairs an on/off setting and a name with a root folder. It hands its photos to
 * MiscIntegrator.ProcessPhotos with save type 0, so they land in a subfolder named after the job
 * number.
 */
using DorneRen.Common;
using CoreLibrary;
using System.Collections.Generic;
using System.IO;

namespace DorneRen.ImportLogic
{
    /// <summary> A system that takes the photos into its folder, one folder a job number </summary>
    public abstract class FolderIntegrator : IBatchSystem
    {
        private readonly string _enabledSetting;
        private readonly string _name;

        /// <summary>
        /// enabledSetting is the key of the on/off setting; name shows up in logs and decides
        /// whether the Misc-only steps run.
        /// </summary>
        protected FolderIntegrator(string enabledSetting, string name)
        {
            _enabledSetting = enabledSetting;
            _name = name;
        }

        /// <summary>
        /// On only when the setting reads "True" in any letter case, so an unset setting leaves the
        /// system off.
        /// </summary>
        public bool IsEnabled() { return GlobalInst.Config.ReadBoolSetting(_enabledSetting); }

        public string GetName() { return _name; }

        public abstract string GetFolder();

        public void HandleEstimate(List<PhotoObject> photos, Estimate est)
        {
            // The MiscIntegrator is used only for its saving code. None of these names is "Misc",
            // so the Misc backup folders and the "000" job numbering are skipped.
            new MiscIntegrator().ProcessPhotos(GetFolder(), est, photos, 0, GetName());
        }
    }

    public class AqIntegrator : FolderIntegrator
    {
        public AqIntegrator() : base("AqImportEnabled", "BrimeVio") { }
        public override string GetFolder() { return GlobalInst.Config.ReadSetting("AqRootFolder", ""); }
    }

    public class PpgIntegrator : FolderIntegrator
    {
        public PpgIntegrator() : base("PpgImportEnabled", "PPG") { }
        public override string GetFolder() { return GlobalInst.Config.ReadSetting("PpgRootFolder", ""); }
    }

    public class QpIntegrator : FolderIntegrator
    {
        public QpIntegrator() : base("QpImportEnabled", "Quote Plus") { }
        public override string GetFolder() { return GlobalInst.Config.ReadSetting("QpRootFolder", ""); }
    }

    public class EqIntegrator : FolderIntegrator
    {
        public EqIntegrator() : base("NewPpgImportEnabled", "EQ") { }
        /// <summary>
        /// Uses the folder that holds the NewPpgExeFile program instead of a folder setting.
        /// </summary>
        public override string GetFolder() { return Path.GetDirectoryName(GlobalInst.Config.ReadSetting("NewPpgExeFile", "")); }
    }

    public class CqIntegrator : FolderIntegrator
    {
        public CqIntegrator() : base("CqImportEnabled", "CQ") { }
        /// <summary>
        /// Uses a fixed CQ folder inside the app folder, with no setting behind it.
        /// </summary>
        public override string GetFolder() { return Path.Combine(GlobalInst.Pathes.GetAppFolder(), "CQ"); }
    }

    public class FqIntegrator : FolderIntegrator
    {
        public FqIntegrator() : base("FqImportEnabled", "FQ") { }
        public override string GetFolder() { return GlobalInst.Config.ReadSetting("FqImageFolder", ""); }
    }

    public class SamIntegrator : FolderIntegrator
    {
        public SamIntegrator() : base("SamImportEnabled", "SAM") { }
        public override string GetFolder() { return GlobalInst.Config.ReadSetting("SamFolder", ""); }
    }
}
