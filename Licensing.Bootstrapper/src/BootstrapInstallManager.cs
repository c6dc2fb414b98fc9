/*
 * Runs a WiX Burn bootstrapper engine through detect, plan and apply for a licensing bundle. It
 * turns the engine's callbacks into a predicted launch mode, progress percentages and an
 * OperationResult. The constructor reads BootstrapperApplicationData.xml from beside the assembly
 * to build the package lists, then subscribes handlers to the engine's events. Detect and
 * PerformOperation block: each starts an engine phase and waits on an AutoResetEvent, which
 * DetectionComplete, ApplyComplete or a failed PlanComplete sets from the callbacks. Cancellation
 * is shared state: setting CancelOperation stores Cancel in _result, and the cache, package-plan,
 * MSI-message and progress handlers then answer the engine with Result.Cancel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System.Threading;
using System.Xml.Serialization;
using System.IO;
using System.Reflection;
using Licensing.Common;


namespace Licensing.Bootstrapper
{
    public class BootstrapInstallManager:IManager
    {
        /// <summary>
        /// Set by DetectionComplete and awaited by Detect. As an AutoResetEvent, each Set releases
        /// one wait and then resets itself.
        /// </summary>
        private AutoResetEvent _waitDetectCompleteEvent = new AutoResetEvent(false);
        /// <summary>
        /// Set through SignalActionCompletetion, by ApplyComplete or by a PlanComplete with a
        /// negative status, and awaited by PerformOperation after each Plan call.
        /// </summary>
        private AutoResetEvent _waitActionCompleteEvent = new AutoResetEvent(false);
        private readonly string BootstrapperApplicationDataFileName = "BootstrapperApplicationData.xml";
        /// <summary>
        /// Package-level prediction built up by SetPredictedLaunchMode across detect callbacks,
        /// then reconciled with _predictedBundleRunMode in Detect.
        /// </summary>
        private LaunchMode _predictedRunMode;
        /// <summary>
        /// Bundle-level prediction written by DetectRelatedBundle. PlanRelatedBundle reads it to
        /// decide whether related bundles are removed.
        /// </summary>
        private LaunchMode _predictedBundleRunMode;
        private InstallationState _currentState;
        /// <summary>
        /// None means the outcome is not decided yet. ApplyComplete and a failed PlanComplete write
        /// it only while it is still None, and CancelOperation reads and writes Cancel here.
        /// </summary>
        private OperationResult _result = OperationResult.None;
        /// <summary>
        /// Divisor applied to the sum of cache and execute percentages. PerformOperation sets 2 for
        /// install and upgrade, and 1 for remove.
        /// </summary>
        private int _phaseCount = 1;
        /// <summary>
        /// Raw engine status kept beside _result, so that failures are reported to ResultHandler
        /// together with the underlying code.
        /// </summary>
        private int _installStatus = 0;
        /// <summary>
        /// Read from the shared static model on every access rather than stored in a field.
        /// </summary>
        private BootstrapperApplication Bootstrapper
        {
            get { return LicenseServerBootstrapper.LicenseServerBAModel.Bootstrapper; }
        }
        private Bundle _bundle;
        private PreInstallConfigHelper _configHelper;
        /// <summary>
        /// Parts of the progress bar that are combined into _overallProgress; CacheAcquireComplete
        /// shows the formula.
        /// </summary>
        private int _cacheProgress = 0;
        private int _executeProgress = 0;
        private int _overallProgress = 0;
        /// <summary>
        /// Points reserved at the top of the bar for post-install configuration. It is 20 for an
        /// install or upgrade unless configuration is deferred, and 0 otherwise.
        /// </summary>
        private int _configProgress = 0;
        /// <summary>
        /// Initialize fills the component lists that the handlers later search by package ID.
        /// Setting CancelOperation to false leaves _result at None, because the setter acts only on
        /// true.
        /// </summary>
        public BootstrapInstallManager()
        {
            _configHelper = new PreInstallConfigHelper();
            Initialize();
            CancelOperation = false;
            // Each engine event is routed to one handler below. The handlers that touch progress
            // fields or CancelOperation lock on this instance.
            this.Bootstrapper.DetectBegin += Bootstrapper_DetectBegin;
            this.Bootstrapper.DetectPriorBundle += DetectPriorBundle;
            this.Bootstrapper.DetectRelatedBundle += DetectRelatedBundle;
            this.Bootstrapper.DetectPackageBegin += HandleDetectComponentBegin;
            this.Bootstrapper.DetectRelatedMsiPackage += HandleRelatedMSIPackageDetection;
            this.Bootstrapper.DetectPackageComplete += HandleDetectComponentComplete;
            this.Bootstrapper.DetectComplete += DetectionComplete;
            this.Bootstrapper.PlanBegin += PlanBegin;
            this.Bootstrapper.PlanRelatedBundle += PlanRelatedBundle;
            this.Bootstrapper.PlanPackageBegin += SetPackagePlanState;
            this.Bootstrapper.PlanPackageComplete += PlanPackageComplete;
            this.Bootstrapper.PlanComplete += PlanComplete;
            this.Bootstrapper.ExecutePackageBegin += NotifyPackageInstallBegin;
            this.Bootstrapper.ExecutePackageComplete += NotifyPackageInstallComplete;
            this.Bootstrapper.ExecuteMsiMessage += HandleMSIMessage;
            this.Bootstrapper.ExecuteProgress += NotifyExecuteProgress;
            this.Bootstrapper.Progress += NotifyProgress;
            this.Bootstrapper.ExecuteComplete += HandleOnExecuteComplete;
            this.Bootstrapper.CacheAcquireProgress += CacheAcquireProgress;
            this.Bootstrapper.CacheAcquireBegin += CacheAcquireBegin;
            this.Bootstrapper.CacheAcquireComplete += CacheAcquireComplete;
            this.Bootstrapper.CachePackageBegin += CachePackageBegin;
            this.Bootstrapper.CachePackageComplete += CachePackageComplete;
            this.Bootstrapper.ApplyBegin += ApplyBegin;
            this.Bootstrapper.ApplyComplete += ApplyComplete;
            this.Bootstrapper.Error += OnError;
        }

        void Bootstrapper_DetectBegin(object sender, DetectBeginEventArgs e)
        {
           Log.TraceInfo("Detect begin Installed : {0}, PackageCount : {1}, Result : {2}", e.Installed.ToString(), e.PackageCount, e.Result.ToString());
        }

        /// <summary>
        /// Each access opens the file next to the executing assembly and deserializes it again, so
        /// Initialize parses it six times. If the file is missing, the FileStream constructor
        /// throws.
        /// </summary>
        private BootstrapperApplicationData BootstrapperApplicationData
        {
            get
            {
                using (FileStream fileStream = new FileStream(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                    BootstrapperApplicationDataFileName), FileMode.Open, FileAccess.Read))
                {
                    // The namespace must match the root element's XML namespace, or Deserialize
                    // throws an InvalidOperationException.
                    XmlSerializer deserializer = new XmlSerializer(typeof(BootstrapperApplicationData), "http://schemas.microsoft.com/wix/2010/BootstrapperApplicationData");
                    return (BootstrapperApplicationData)deserializer.Deserialize(fileStream);
                }
            }
        }
        private void Initialize()
        {
            // The bundle version comes from the engine's WixBundleVersion variable rather than
            // from the manifest. DetectRelatedBundle compares related bundle versions against it.
            _bundle = new Bundle() { Name = this.BootstrapperApplicationData.WixBundleProperties.DisplayName,
                ProductCode = this.BootstrapperApplicationData.WixBundleProperties.Id,
                UpgradeCode = this.BootstrapperApplicationData.WixBundleProperties.UpgradeCode,
                Version = this.Bootstrapper.Engine.VersionVariables["WixBundleVersion"]};
            // Splits the manifest's packages by ID. Packages named in WixMbaPrereqInformation go
            // to PreReqComponents and all others to AvailableInstallableComponents. Example:
            // packages A, B and C, with B as a prerequisite, give available [A, C] and
            // prerequisites [B].
            List<MBAPrereqComponent> mbaPrereqs = this.BootstrapperApplicationData.WixMbaPrereqInformation
                .Select(x => new MBAPrereqComponent() { ID = x.PackageId }).ToList();
            // The Where queries are lazy, so the Component objects are built only when the foreach
            // loops below enumerate them.
            IEnumerable<Component> components = this.BootstrapperApplicationData.WixPackageProperties
                .Select(x => new Component(x)).Where(pkg=>!mbaPrereqs.Any(preReq => preReq.ID == pkg.ID));
            IEnumerable<Component> prereqs = this.BootstrapperApplicationData.WixPackageProperties
                .Select(x => new Component(x)).Where(pkg => mbaPrereqs.Any(preReq => preReq.ID == pkg.ID));
            foreach (var item in components)
            {
                InstallationEnvironment.AvailableInstallableComponents.Add(item);
            }
            foreach (var item in prereqs)
            {
                InstallationEnvironment.PreReqComponents.Add(item);
            }
        }
        /// <summary>
        /// Called from both HandleRelatedMSIPackageDetection and HandleDetectComponentComplete, so
        /// one package can add to the prediction more than once. Prerequisite packages never reach
        /// this method, because the callers search only AvailableInstallableComponents.
        /// </summary>
        private void SetPredictedLaunchMode(Component pkg)
        {
            LaunchMode componentPredictedRunMode = LaunchMode.None;
            // A related package that is older and being replaced (Burn reports it as a major
            // upgrade, or a removal) means this run upgrades. A related package that is newer
            // (reported as a downgrade) means this run modifies.
            if ((pkg.Operation == RelatedComponentOperation.MajorUpgrade) || (pkg.Operation == RelatedComponentOperation.Remove))
            {
                componentPredictedRunMode = LaunchMode.Upgrade;
            }
            else if (pkg.Operation == RelatedComponentOperation.Downgrade)
            {
                componentPredictedRunMode = LaunchMode.Repair;
            }
            else
            {
                // With no related-package operation, the detected state decides: Absent predicts
                // Install, PartialClusterInstalled predicts Remove, and every other state predicts
                // None.
                switch (pkg.CurrentState)
                {
                    case ComponentState.PartialClusterInstalled:
                        componentPredictedRunMode = LaunchMode.Remove;
                        break;
                    case ComponentState.Absent:
                        componentPredictedRunMode = LaunchMode.Install;
                        break;
                    default:
                        componentPredictedRunMode = LaunchMode.None;
                        break;
                }
            }
            // The first package to give a prediction sets the mode. A later package that predicts
            // a different mode makes it Unknown. None predictions never override or conflict.
            if (_predictedRunMode == LaunchMode.None)
            {
                _predictedRunMode = componentPredictedRunMode;
            }
            else if (componentPredictedRunMode != LaunchMode.None && componentPredictedRunMode != _predictedRunMode)
            {
                // Example: package A predicts Install, then B predicts Upgrade, so the mode
                // becomes Unknown. A third package predicting Install leaves it Unknown, because
                // Unknown is not None and any different prediction keeps it Unknown.
                _predictedRunMode = LaunchMode.Unknown;
            }
        }
        private void DetectRelatedBundle(object sender, DetectRelatedBundleEventArgs e)
        {
            Log.TraceInfo("Related bundle product code : {0} \n relation type {1}, Operation {2}, Version : {3} Bundle Tag : {4}",
                e.ProductCode, e.RelationType.ToString(), e.Operation.ToString(), e.Version.ToString(), e.BundleTag);
            // Each call overwrites the previous bundle prediction, so with several related bundles
            // the last one reported wins. Relation types other than Detect and Upgrade leave the
            // prediction unchanged.
            if (e.RelationType == RelationType.Detect)
            {
                if (e.Version.CompareTo(_bundle.Version) < 0)
                {
                    _predictedBundleRunMode = LaunchMode.Upgrade;
                    if (e.Version.Major == _bundle.Version.Major && e.Version.Minor == _bundle.Version.Minor && e.Version.Build == _bundle.Version.Build)
                    {
                        _predictedBundleRunMode = LaunchMode.Repair;
                    }
                }
                else if (e.Version.CompareTo(_bundle.Version) == 0)
                {
                    _predictedBundleRunMode = LaunchMode.None; //Same Version so it can be treated as clean install.
                }
                else if (_bundle.Version.CompareTo(e.Version) < 0)
                {
                    _predictedBundleRunMode = LaunchMode.Repair; //This is downgrade operation.
                }
            }
            else if (e.RelationType == RelationType.Upgrade)
            {
                // For an Upgrade relation, the engine's own operation decides: MajorUpgrade or
                // MinorUpdate predicts Upgrade, and any other operation predicts Repair.
                if (e.Operation == RelatedOperation.MajorUpgrade || e.Operation == RelatedOperation.MinorUpdate)
                {
                    _predictedBundleRunMode = LaunchMode.Upgrade;
                }
                else
                {
                    _predictedBundleRunMode = LaunchMode.Repair;
                }
            }
        }
        private void DetectPriorBundle(object sender, DetectPriorBundleEventArgs e)
        {
            Log.TraceInfo("Bundle ID {0}", e.BundleId);
        }
        /// <summary>
        /// Releases the Detect call that waits on _waitDetectCompleteEvent. The detect status
        /// carried in e is not examined.
        /// </summary>
        private void DetectionComplete(object sender, DetectCompleteEventArgs e)
        {
            _waitDetectCompleteEvent.Set();
        }
        /// <summary>
        /// Records the detected state of a known package and folds it into the prediction. IDs not
        /// found in the installable list are ignored, and so are items that are not Component
        /// instances, for which the as cast yields null.
        /// </summary>
        private void HandleDetectComponentComplete(object sender, DetectPackageCompleteEventArgs e)
        {
             Component pkg = InstallationEnvironment.AvailableInstallableComponents.FirstOrDefault(x => x.ID == e.PackageId) as Component;
            if (pkg != null)
            {
                pkg.CurrentState = e.State.ToComponentState();
                SetPredictedLaunchMode(pkg);
            }
        }
        /// <summary>
        /// Stores the related MSI operation on the package. From then on, SetPredictedLaunchMode
        /// checks the operation before the detected state, so later predictions for this package
        /// come from the operation.
        /// </summary>
        private void HandleRelatedMSIPackageDetection(object sender, DetectRelatedMsiPackageEventArgs e)
        {
            Log.TraceInfo("Related Operation {0}, {1}", e.Operation.ToString(), e.Version);
            Component pkg = InstallationEnvironment.AvailableInstallableComponents.FirstOrDefault(x => x.ID == e.PackageId) as Component;
            if (pkg != null)
            {
                pkg.Operation = e.Operation.ToRelatedComponentOperation();
                SetPredictedLaunchMode(pkg);
            }
        }
        /// <summary>
        /// Every package is accepted for detection.
        /// </summary>
        private void HandleDetectComponentBegin(object sender, DetectPackageBeginEventArgs e)
        {
            e.Result = Result.Ok;
        }

        /// <summary>
        /// When the bundle prediction is Upgrade, the engine is asked to remove each related bundle
        /// during this apply. In other modes the engine's own request state is kept.
        /// </summary>
        private void PlanRelatedBundle(object sender, PlanRelatedBundleEventArgs e)
        {
            Log.TraceInfo("{0} {1} {2} {3}", e.BundleId, e.Result.ToString(), e.State, sender.ToString());
            if (_predictedBundleRunMode == LaunchMode.Upgrade)
            {
                e.State = RequestState.Absent;
            }
        }
        private void PlanBegin(object sender, PlanBeginEventArgs e)
        {
            _currentState = InstallationState.Planning;
        }
        /// <summary>
        /// Event to set the plan state for the package .This will indicate the bootstrapper whether to execute the application setup / skip the setup execution
        /// for provided specific setup.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SetPackagePlanState(object sender, PlanPackageBeginEventArgs e)
        {
            Component comp = InstallationEnvironment.AvailableInstallableComponents.FirstOrDefault(x => x.ID == e.PackageId) as Component;
            Log.TraceInfo("Package plan state for package id {0}", e.PackageId);
            // Packages missing from the installable list, such as prerequisites, get
            // RequestState.None so the engine takes no action on them. Known packages keep the
            // engine's requested state.
            if (comp == null)
                e.State = RequestState.None;
            // A pending cancel stops planning at the first package that reaches this handler.
            e.Result = CancelOperation ? Result.Cancel : Result.Ok;
        }
        /// <summary>
        /// Registers a log variable with the bundle log handler for each planned package.
        /// </summary>
        private void PlanPackageComplete(object sender, PlanPackageCompleteEventArgs e)
        {
            LicenseServerBootstrapper.BundleLogsHandler.AddPackageLogVariable(e.PackageId);
        }
        private void PlanComplete(object sender, PlanCompleteEventArgs e)
        {
            Log.TraceInfo("Planning completed, Apply now");
            // A negative status means planning failed. Apply is skipped, so no ApplyComplete
            // follows: the status is stored as the model's result and as _result, as
            // ApplyComplete would, and the waiting PerformOperation is released here.
            if (e.Status >= 0)
            {
                Log.TraceInfo("Planning completed, Apply now");
                // The outcome of Apply arrives later through ApplyComplete, which releases the
                // waiting PerformOperation.
                LicenseServerBootstrapper.LicenseServerBAModel.Engine.Apply(LicenseServerBootstrapper.LicenseServerBAModel.WindowHandle);
            }
            else
            {
                LicenseServerBootstrapper.LicenseServerBAModel.Result = e.Status;
                if (_result == OperationResult.None)
                {
                    SetResultToMSIExecCode(e.Status);
                    _installStatus = e.Status;
                }
                SignalActionCompletetion();
            }
            // Set after both branches, so PlanningComplete is also the state after a failed plan.
            _currentState = InstallationState.PlanningComplete;
        }

        private void ApplyBegin(object sender, ApplyBeginEventArgs e)
        {
            _currentState = InstallationState.Applying;
        }
        /// <summary>
        /// Return result to the bootstrapping environment indicating operation success .
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ApplyComplete(object sender, ApplyCompleteEventArgs e)
        {
            Log.TraceInfo("Apply Complete with result {0} and status {1}", e.Result, e.Status);
            // The raw status is always stored on the shared model, even when _result was already
            // set, for example by a cancel.
            LicenseServerBootstrapper.LicenseServerBAModel.Result =e.Status;
            // Once _result is set, for example to Cancel by CancelOperation, the apply
            // status no longer changes it. A cancel therefore survives a non-zero status.
            if (_result == OperationResult.None)
            {
                //MSIEXEC exit code yet to set.
                SetResultToMSIExecCode(e.Status);
                _installStatus = e.Status;
                Log.TraceInfo("Apply Complete with result {0} and status {1}", e.Status, _result.ToString());
            }
            _currentState = InstallationState.Completed;
            // PerformOperation is released only after _result and _installStatus are written, so
            // it reads their final values.
            SignalActionCompletetion();
        }

        private void SetResultToMSIExecCode(int status)
        {
            // Zero is success. Any other value goes through the switch below, where unlisted codes
            // become InstallFailure. Example: status 2 gives MsiMissing, and 1603 gives
            // InstallFailure.
            if (status == 0)
            {
                _result = OperationResult.Success;
            }
            else
            {
                // Only the low 16 bits are compared, so a status that carries its code in the low
                // word (an HRESULT-style value) maps to the same result as the bare code. Example:
                // 0x80070652 & 0xFFFF is 1618, which maps to AnotherInstallationInProgess.
                switch (status & 0x0000ffff)
                {
                    case 2:
                        _result = OperationResult.MsiMissing;
                        break;
                    case 1618:
                        _result = OperationResult.AnotherInstallationInProgess;
                        break;
                    case 32:
                        _result = OperationResult.CannotAccessFile;
                        break;
                    default:
                        _result = OperationResult.InstallFailure;
                        break;
                }
            }
        }
        /// <summary>
        /// Only success is recorded on the shared environment. A nonzero execute status leaves
        /// InstallResult as it was, and the failure reaches _result through ApplyComplete.
        /// </summary>
        private void HandleOnExecuteComplete(object sender, ExecuteCompleteEventArgs e)
        {
            if (e.Status == 0)
            {
                InstallationEnvironment.InstallResult = OperationResult.Success;
            }
        }
        private void HandleMSIMessage(object sender, ExecuteMsiMessageEventArgs e)
        {
            // Locking on this instance serializes the handlers that read CancelOperation or update
            // the progress fields.
            lock (this)
            {
                switch (e.MessageType)
                {
                    case InstallMessage.FatalExit:
                    case InstallMessage.Error:
                        // A fatal or error MSI message is only logged; the waiting PerformOperation
                        // is released by ApplyComplete, once _result holds the apply's outcome.
                        Log.TraceError("MSI message {0}", e.Message);
                        break;
                    default:
                        break;
                }
                // Answering Cancel to an MSI message passes a pending cancel on to the engine
                // while a package is executing.
                e.Result = CancelOperation ? Result.Cancel : Result.Ok;
            }
        }
        private void CachePackageComplete(object sender, CachePackageCompleteEventArgs e)
        {
            Log.TraceEntryExit("Entry");
            lock (this)
            {
                e.Result = CancelOperation ? Result.Cancel : Result.Ok;
            }
        }
        /// <summary>
        /// The cache begin and complete handlers only answer the engine, with Cancel once
        /// CancelOperation has been set.
        /// </summary>
        private void CachePackageBegin(object sender, CachePackageBeginEventArgs e)
        {
            Log.TraceEntryExit("Entry");
            lock (this)
            {
                e.Result = CancelOperation ? Result.Cancel : Result.Ok;
            }
        }
        private void CacheAcquireComplete(object sender, CacheAcquireCompleteEventArgs e)
        {
            lock (this)
            {
                // The cache phase is done, so its share is pinned at 100 even if the last progress
                // report was lower.
                _cacheProgress = 100;
                // Cache and execute each report 0 to 100, so dividing their sum by _phaseCount gives
                // the combined share, and _configProgress is taken off to leave room for
                // post-install configuration. Example: a clean install with _phaseCount 2 and
                // _configProgress 20, cache 100 and execute 50, gives (100 + 50) / 2 - 20 = 55.
                // UpdateProgress clamps the result to 0..100.
                _overallProgress = (_cacheProgress + _executeProgress) / _phaseCount - _configProgress;
                UpdateProgress(_overallProgress);
                e.Result = CancelOperation ? Result.Cancel : Result.Ok;
            }
        }
        private void CacheAcquireBegin(object sender, CacheAcquireBeginEventArgs e)
        {
            lock (this)
            {
                e.Result = CancelOperation ? Result.Cancel : Result.Ok;
            }
        }
        private void CacheAcquireProgress(object sender, CacheAcquireProgressEventArgs e)
        {
            lock (this)
            {
                _cacheProgress = e.OverallPercentage;
                // Example: an install with _phaseCount 2 and _configProgress 20, with cache at 30
                // and execute at 0, gives 30 / 2 - 20 = -5 by integer division, which
                // UpdateProgress shows as 0.
                _overallProgress = (_cacheProgress + _executeProgress) / _phaseCount - _configProgress;
                UpdateProgress(_overallProgress);
                e.Result = CancelOperation ? Result.Cancel : Result.Ok;
            }
        }
        /// <summary>
        /// Takes the engine's overall percentage directly, without calling UpdateProgress, so
        /// listeners are not notified from here. The next cache or execute callback recomputes the
        /// value, and PerformOperation adds 2 to the last stored value when configuration starts.
        /// </summary>
        private void NotifyProgress(object sender, Microsoft.Tools.WindowsInstallerXml.Bootstrapper.ProgressEventArgs e)
        {
            lock (this)
            {
                _overallProgress = e.OverallPercentage;
                Log.TraceInfo("Progress:: Progress Percentage : {0}, OverallProgress : {1}", e.ProgressPercentage, e.OverallPercentage);
                e.Result = CancelOperation ? Result.Cancel : Result.Ok;
            }
        }
        private void NotifyExecuteProgress(object sender, ExecuteProgressEventArgs e)
        {
            lock (this)
            {
                // Example: an upgrade with ConfigureLater set has _configProgress 0, so cache 100
                // and execute 80 give (100 + 80) / 2 = 90.
                _executeProgress = e.ProgressPercentage;
                _overallProgress = (_cacheProgress + _executeProgress) / _phaseCount - _configProgress;
                UpdateProgress(_overallProgress);
                e.Result = CancelOperation ? Result.Cancel : Result.Ok;
            }
        }
        private void NotifyPackageInstallComplete(object sender, ExecutePackageCompleteEventArgs e)
        {
            lock (this)
            {
                // Raises ComponentInstallProgress with Installed only for packages in the
                // installable list. Listeners run while the lock on this instance is held.
                IInstallableComponent comp = InstallationEnvironment.AvailableInstallableComponents.FirstOrDefault(x => x.ID == e.PackageId);
                if (comp != null)
                {
                    ComponentInstallProgressArgs args = new ComponentInstallProgressArgs(comp, ProgressState.Installed);
                    if (ComponentInstallProgress != null)
                        ComponentInstallProgress(this, args);
                }
            }
        }
        private void NotifyPackageInstallBegin(object sender, ExecutePackageBeginEventArgs e)
        {
            lock (this)
            {
                // Same lookup as the completion handler, but it reports Installing when the engine
                // starts a package.
                IInstallableComponent comp = InstallationEnvironment.AvailableInstallableComponents.FirstOrDefault(x => x.ID == e.PackageId);
                if (comp != null)
                {
                    ComponentInstallProgressArgs args = new ComponentInstallProgressArgs(comp, ProgressState.Installing);
                    if (ComponentInstallProgress != null)
                        ComponentInstallProgress(this, args);
                }
            }
        }
        /// <summary>
        /// Log errors in trace log.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnError(object sender, Microsoft.Tools.WindowsInstallerXml.Bootstrapper.ErrorEventArgs e)
        {
            Log.TraceError("Error : {0} : {1}",e.ErrorCode,e.ErrorMessage);
        }
        private void UpdateProgress(int overallProgress)
        {
            // Clamps the value to 0..100 before notifying, so -5 becomes 0 and 120 becomes 100.
            // The event also carries _currentState, which separates install progress from the
            // Configuring phase.
            overallProgress = overallProgress < 0 ? 0: overallProgress;
            overallProgress = overallProgress > 100 ? 100: overallProgress;
            Licensing.Common.ProgressEventArgs args = new Licensing.Common.ProgressEventArgs(overallProgress, _currentState);
            if (OperationProgress != null)
                OperationProgress(this, args);
        }
        #region IInstallManager Members


        public InstallationState CurrentState
        {
            get { return _currentState; }
        }
        public event EventHandler<Licensing.Common.ProgressEventArgs> OperationProgress;
        public event EventHandler<ComponentInstallProgressArgs> ComponentInstallProgress;
        /// <summary>
        /// Starts engine detection and blocks until DetectionComplete fires, while the detect
        /// handlers fill _predictedRunMode and _predictedBundleRunMode. The predicted mode is
        /// returned through the ref parameter, and the return value is the detection result.
        /// </summary>
        public OperationResult Detect(ref LaunchMode predictedRunMode)
        {
			Log.TraceEntryExit("DetectComponents");
			OperationResult detectionResult = OperationResult.Success;
            LicenseServerBootstrapper.LicenseServerBAModel.Engine.Detect();
            _currentState = InstallationState.Detecting;
            _waitDetectCompleteEvent.WaitOne();
            Log.TraceInfo("Predicted Bundle Run Mode {0} and Package RunMode {1}", _predictedBundleRunMode, _predictedRunMode);
            // A bundle-level upgrade is kept only when the packages also predict Upgrade.
            // Otherwise the mode is cleared. A bundle-level Repair always overrides the package
            // prediction.
            if (_predictedBundleRunMode == LaunchMode.Upgrade && _predictedRunMode != LaunchMode.Upgrade)
            {
                // Example: a bundle Upgrade with packages predicting Install ends as None. So does
                // a bundle Upgrade with packages at Unknown.
                _predictedRunMode = LaunchMode.None;
            }
            if(_predictedBundleRunMode == LaunchMode.Repair)
            {
                _predictedRunMode = LaunchMode.Repair;
            }

			// On an upgrade, the config helper's pre-install check decides whether Upgrade stands.
			// A failure falls back to None and is returned as the detection result. CheckCluster
			// runs whatever that check returns.
			if (_predictedRunMode == LaunchMode.Upgrade)
            {
                detectionResult = _configHelper.UpgradeInfoBeforeInstall();
                _configHelper.CheckCluster();
                if (detectionResult != OperationResult.Success)
                    _predictedRunMode = LaunchMode.None;
                Log.TraceInfo("Upgrade from {0}", InstallationEnvironment.UpgradeFrom.ToString());
            }
            // A Remove prediction on a system that is not yet configured becomes Configure, which
            // PerformOperation handles without planning any engine action.
            if (_predictedRunMode == LaunchMode.Remove && !_configHelper.IsAlreadyConfigured)
            {
                _predictedRunMode = LaunchMode.Configure;
            }
            Log.TraceInfo("Detection completed. Predicted LaunchMode {0}", _predictedRunMode.ToString());
            _currentState = InstallationState.DetectComplete;
            predictedRunMode = _predictedRunMode;
            return detectionResult;
        }
        public OperationResult PerformOperation(LaunchMode runmode)
        {
            Log.TraceEntryExit("Entry");
            Log.TraceInfo("Going to perform opertation {0}", runmode.ToString());
            // In the analytics-only modes, the tool's nonzero exit code is cast to OperationResult
            // and returned directly, without going through ResultHandler.
            if (runmode == LaunchMode.Configure && InstallationEnvironment.UserPrefs.ConfigureAnalyticsOnly)
            {
                ConfigLauncher cl = new ConfigLauncher();
                Log.TraceInfo("Launching Post Config tool");
                int exitCode = cl.LaunchPostConfig();
                if (exitCode != 0)
                    return (OperationResult)exitCode;
                return OperationResult.Success;
            }
            else if (runmode == LaunchMode.Configure && InstallationEnvironment.UserPrefs.ReadAnalyticsOnly)
            {
                ConfigLauncher cl = new ConfigLauncher();
                Log.TraceInfo("Launching Post Config tool");
                int exitCode = cl.LaunchPostConfig();
                if (exitCode != 0)
                    return (OperationResult)exitCode;
                return OperationResult.Success;
            }
            else if (runmode == LaunchMode.Configure && (InstallationEnvironment.UserPrefs.ConfigureLater))
            {
                return OperationResult.Cancel;//Cancel the bootstrapper operation as no other applications to be contribute.
            }
            else
            {
                // Install and Upgrade plan an engine Install and block until ApplyComplete or a
                // failed plan releases the wait. Only a Success result switches the mode to
                // Configure, so that the post-config tool runs afterwards.
                if (runmode == LaunchMode.Install || runmode == LaunchMode.Upgrade)
                {
                    // Two phases because cache and execute each report 0 to 100. Configuration
                    // reserves 20 points unless it is deferred.
                    _phaseCount = 2;
                    if(!InstallationEnvironment.UserPrefs.ConfigureLater)
                    {
                        _configProgress = 20;
                    }
                    LicenseServerBootstrapper.LicenseServerBAModel.Engine.Plan(LaunchAction.Install);
                    _waitActionCompleteEvent.WaitOne();
                    if (_result == OperationResult.Success)
                        runmode = LaunchMode.Configure;
                }
                else if (runmode == LaunchMode.Remove)
                {
                    // Remove plans Uninstall, keeps its run mode and so never reaches the
                    // configuration step below.
                    _phaseCount = 1;
                    // Remove (also the add-node prediction) plans an Uninstall action through the engine.
                    LicenseServerBootstrapper.LicenseServerBAModel.Engine.Plan(LaunchAction.Uninstall);
                    _waitActionCompleteEvent.WaitOne();
                }
                // InstallFailure is translated into a failure for each mode. Cancel is reported
                // without a status, and any other non-success result, such as MsiMissing, is
                // reported unchanged with _installStatus.
                if (_result == OperationResult.InstallFailure)
                {
                    Log.TraceError("Operation failed : {0}", _result.ToString());
                    // Each mode sets its own failure. A Configure run mode matches no case here,
                    // so no result is set for it.
                    switch (runmode)
                    {
                        case LaunchMode.Install:
                            InstallationEnvironment.ResultHandler.SetResult(OperationResult.InstallFailure, _installStatus);
                            break;
                        case LaunchMode.Upgrade:
                            InstallationEnvironment.ResultHandler.SetResult(OperationResult.UpgradeFailed, _installStatus);
                            break;
                        case LaunchMode.Remove:
                            InstallationEnvironment.ResultHandler.SetResult(OperationResult.UninstallFailed, _installStatus);
                            break;
                    }
                }
                else if (_result == OperationResult.Cancel)
                {
                    InstallationEnvironment.ResultHandler.SetResult(OperationResult.Cancel);
                }
                else if (_result != OperationResult.Success)
                    InstallationEnvironment.ResultHandler.SetResult(_result, _installStatus);
                // Configuration runs when it was not deferred, or on a cluster installation even
                // when it was. Example: an install succeeds with ConfigureLater true and
                // IsClusterInstallation false, so runmode is Configure but the tool is skipped and
                // Success is returned.
                if (runmode == LaunchMode.Configure && (!InstallationEnvironment.UserPrefs.ConfigureLater || InstallationEnvironment.UserPrefs.IsClusterInstallation))
                {
                    if (_result != OperationResult.Cancel)
                    {
                        _currentState = InstallationState.Configuring;
                        // The bar moves 2 points past the last stored value to show configuration
                        // has started, for example from 80 to 82, and then jumps to 100 once the
                        // tool exits.
                        UpdateProgress(_overallProgress + 2);
                        ConfigLauncher cl = new ConfigLauncher();
                        Log.TraceInfo("Launching Post Config tool");
                        int exitCode = cl.LaunchPostConfig();
                        _currentState = InstallationState.Completed;
                        UpdateProgress(100);
                        // A nonzero exit code is cast directly to OperationResult and replaces the
                        // install result, which is then reported through ResultHandler and
                        // returned.
                        if (exitCode != 0)
                            _result = (OperationResult)exitCode;
                        else
                            _result = OperationResult.Success;
                        InstallationEnvironment.ResultHandler.SetResult(_result);
                    }
                } 
            }
            return _result;
        }
        /// <summary>
        /// Cancel state lives in _result. Reading returns true once _result is Cancel, and setting
        /// false never clears a cancel. Setting true overwrites any stored result. Since
        /// ApplyComplete and PlanComplete write _result only while it is None, the cancel lasts
        /// until PerformOperation returns it.
        /// </summary>
        public bool CancelOperation
        {
            get
            {
                return _result == OperationResult.Cancel;
            }
            set
            {
                if (value)
                {
                    _result = OperationResult.Cancel;
                }
            }
        }
        public OperationResult ReadAndValidateUserInputs(string[] args)
        {
            // Parses the raw arguments, then validates them through the overload below.
            CommandLineArgumentParser cmdLineInput = new CommandLineArgumentParser(args);
            return ReadAndValidateUserInputs(cmdLineInput);
        }
        /// <summary>
        /// Arguments are checked in turn, and the first invalid one stops the method: its error is
        /// recorded with ResultHandler and returned. Values that pass are stored on UserPrefs, and
        /// once all pass, Validator.ValidateUserInputs gives the final result.
        /// </summary>
        public OperationResult ReadAndValidateUserInputs(CommandLineArgumentParser cmdLineInput)
        {
            Log.TraceInfo("Start");
            long portValue = 0;
            int intValue = 0;
            // LACPort is reset to 0 on every call, and no argument read here sets it.
            InstallationEnvironment.UserPrefs.LACPort = 0;
            // License server and vendor daemon ports are read only on a fresh install or on an
            // upgrade from LMC. In other modes these arguments are ignored.
            if (InstallationEnvironment.LaunchMode == LaunchMode.Install || (InstallationEnvironment.LaunchMode == LaunchMode.Upgrade
                 && InstallationEnvironment.UpgradeFrom == UpgradeFrom.LMC))
            {
                if (!string.IsNullOrEmpty(cmdLineInput[InputArgumentProperty.LicenseServerPort]))
                {
                    // long.TryParse rejects non-numeric text such as abc. A parsed 0 is accepted
                    // but leaves the stored port as it was.
                    if (!long.TryParse(cmdLineInput[InputArgumentProperty.LicenseServerPort], out portValue))
                    {
                        InstallationEnvironment.ResultHandler.SetResult(OperationResult.LSPortInvalid);
                        return OperationResult.LSPortInvalid;
                    }
                    if (portValue != 0)
                        InstallationEnvironment.UserPrefs.LSPort = portValue;
                }
                if (!string.IsNullOrEmpty(cmdLineInput[InputArgumentProperty.VendorDaemonPort]))
                {
                    if (!long.TryParse(cmdLineInput[InputArgumentProperty.VendorDaemonPort],out portValue))
                    {
                        InstallationEnvironment.ResultHandler.SetResult(OperationResult.VDPortInvalid);
                        return OperationResult.VDPortInvalid;
                    }
                    if(portValue != 0)
                        InstallationEnvironment.UserPrefs.VDPort = portValue;
                }
            }

            // The web-service port, ConfigureLater and install location are also read on upgrades
            // from LAC_WITHOUT_SLS.
            if (InstallationEnvironment.LaunchMode == LaunchMode.Install || (InstallationEnvironment.LaunchMode == LaunchMode.Upgrade
                 && (InstallationEnvironment.UpgradeFrom == UpgradeFrom.LMC || InstallationEnvironment.UpgradeFrom == UpgradeFrom.LAC_WITHOUT_SLS)))
            {
                if (!string.IsNullOrEmpty(cmdLineInput[InputArgumentProperty.WebServicesForLicensingPort]))
                {
                    if (!long.TryParse(cmdLineInput[InputArgumentProperty.WebServicesForLicensingPort], out portValue))
                    {
                        InstallationEnvironment.ResultHandler.SetResult(OperationResult.WSLPortInvalid);
                        return OperationResult.WSLPortInvalid;
                    }
                    if (portValue != 0)
                        InstallationEnvironment.UserPrefs.WSLPort = portValue;
                }
                if (!string.IsNullOrEmpty(cmdLineInput[InputArgumentProperty.ConfigureLater]))
                {
                    if (!int.TryParse(cmdLineInput[InputArgumentProperty.ConfigureLater], out intValue))
                    {
                        InstallationEnvironment.ResultHandler.SetResult(OperationResult.IncorrectArgs);
                        return OperationResult.IncorrectArgs;
                    }
                    // Only 1 turns ConfigureLater on; any other integer, such as 0 or 2, turns it
                    // off.
                    InstallationEnvironment.UserPrefs.ConfigureLater = (intValue == 1) ? true : false;
                }

                string installLocation = string.Empty;
                if(!string.IsNullOrEmpty(cmdLineInput[InputArgumentProperty.InstallLocation]))
                { 
                    installLocation = cmdLineInput[InputArgumentProperty.InstallLocation];
                    // A relative install location is ignored without an error, leaving the stored
                    // location as it was.
                    if (Path.IsPathRooted(installLocation))
                    {
                        InstallationEnvironment.UserPrefs.InstallLocation = installLocation;
                    }
                }
            }
           
            if (!string.IsNullOrEmpty(cmdLineInput[InputArgumentProperty.AnalyticsOptIn]))
            {
                bool isExists = false;
                foreach (AnalyticsOptIn item in Enum.GetValues(typeof(AnalyticsOptIn)))
                {
                    // The value must equal an AnalyticsOptIn member name, ignoring case. For
                    // example, none matches AnalyticsOptIn.None, while an unknown name fails the
                    // whole call with IncorrectArgs.
                    if (item.ToString().Equals(cmdLineInput[InputArgumentProperty.AnalyticsOptIn], StringComparison.OrdinalIgnoreCase))
                    {
                        InstallationEnvironment.UserPrefs.AnalyticsOptInPreference = item;
                        Log.TraceInfo("CEIPOPTIN value {0}", item);
                        isExists = true;
                        break;
                    }
                }
                if (!isExists)
                {
                    Log.TraceInfo("CEIPOPTIN invalid");
                    InstallationEnvironment.ResultHandler.SetResult(OperationResult.IncorrectArgs);
                    return OperationResult.IncorrectArgs;
                } 
            }
            else
            {
                Log.TraceInfo("Read and Validate Else Case - DisplayMode: {0}", InstallationEnvironment.UserPrefs.DisplayMode);
                // Without the argument, a quiet run records Empty and any other display mode
                // records None.
                if (InstallationEnvironment.UserPrefs.DisplayMode == DisplayMode.Quiet)
                {
                    InstallationEnvironment.UserPrefs.AnalyticsOptInPreference = AnalyticsOptIn.Empty;
                }
                else
                {
                    InstallationEnvironment.UserPrefs.AnalyticsOptInPreference = AnalyticsOptIn.None;
                }
            }

            // Matched by member name, as for analytics. Without the argument, the renewal
            // preference is left as it was.
            if (!string.IsNullOrEmpty(cmdLineInput[InputArgumentProperty.SARenewalOptIn]))
            {
                bool isExists = false;
                foreach (SARenewalOptIn item in Enum.GetValues(typeof(SARenewalOptIn)))
                {
                    if (item.ToString().Equals(cmdLineInput[InputArgumentProperty.SARenewalOptIn], StringComparison.OrdinalIgnoreCase))
                    {
                        InstallationEnvironment.UserPrefs.SARenewalOptInPreference = item;                        
                        isExists = true;
                        break;
                    }
                }
                if (!isExists)
                {
                    Log.TraceInfo("SARENEWALOPTIN invalid");
                    InstallationEnvironment.ResultHandler.SetResult(OperationResult.IncorrectArgs);
                    return OperationResult.IncorrectArgs;
                }
                 
            }
            if (!string.IsNullOrEmpty(cmdLineInput[InputArgumentProperty.NoFirewallException]))
            {
                if (!int.TryParse(cmdLineInput[InputArgumentProperty.NoFirewallException], out intValue))
                {
                    InstallationEnvironment.ResultHandler.SetResult(OperationResult.IncorrectArgs);
                    return OperationResult.IncorrectArgs;
                }
                // The flag is inverted: 0 means configure the firewall, and any other integer
                // means do not. Example: 1 sets ConfigureFirewall to false, which the trace below
                // logs as NO_FIREWALL True.
                InstallationEnvironment.UserPrefs.ConfigureFirewall = (intValue == 0) ? true : false;
            }
            
            Log.TraceInfo("LSPORT : {0}, VDPORT : {1}, WSLPORT : {2}, MCPORT : {3}, CONFIGURE_LATER : {4}, ISCLUSTER : {5}, CLUSTERGROUP : {6}, NO_FIREWALL : {7}, INSTALLDIR : {8}, CEIPOPTIN : {9}, SARENEWALOPTIN : {10}", InstallationEnvironment.UserPrefs.LSPort,
                    InstallationEnvironment.UserPrefs.VDPort, InstallationEnvironment.UserPrefs.WSLPort, InstallationEnvironment.UserPrefs.LACPort, InstallationEnvironment.UserPrefs.ConfigureLater,
                    InstallationEnvironment.UserPrefs.IsClusterInstallation, InstallationEnvironment.UserPrefs.CurrentGroup, !InstallationEnvironment.UserPrefs.ConfigureFirewall, 
                    InstallationEnvironment.UserPrefs.InstallLocation, InstallationEnvironment.UserPrefs.AnalyticsOptInPreference, InstallationEnvironment.UserPrefs.SARenewalOptInPreference.ToString());
            return Validator.ValidateUserInputs();
        }
        #endregion

        /// <summary>
        /// Shared by ApplyComplete and a failed PlanComplete to wake the PerformOperation call
        /// waiting on _waitActionCompleteEvent.
        /// </summary>
        private void SignalActionCompletetion()
        {
            _waitActionCompleteEvent.Set();
        }
    }
}
