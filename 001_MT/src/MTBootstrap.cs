/*
 * Starts the game by overriding Bootstrap hooks for platform and game system setup, environment
 * setup, dev-variable watching and module registration. InitializeEnvironment loads layered config
 * assets first, so the logger, runtime script, debug and integrity steps after it can read config
 * flags such as DebugMenu or Variant. InitializeModule defines module groups, then registers
 * input, dev, network, view and logic modules in that order, mostly at Default priority, with the
 * input and joystick modules at Early. Logic setup loads the game databases and applies the stored
 * language before registering its modules.
 */
using System;
using UnityEngine;
using Melvezo;
using DG.Tweening;
using MT.Common;


public class MTBootstrap : Bootstrap
{

  public override void BeginHook()
  {
  }
	
  public override void InitializeSystem()
  {
    Platform.Initialize();
    GameSystem.Initialize();
  }

  public override void EndHook()
  {
  }
	
  public override void InitializeEnvironment()
  {
    // Runs first because most of the later steps here read GameSystem config flags that this call
    // loads.
    LoadConfigVariables();
    ConfigureLogger();
    ConfigureRuntimeScript();
    ConfigureDebugEnvironment();
    ConfigureLibraries();
    Configure60Fps();
    // Runs last, so a failed integrity check throws only after logging and the other environment
    // settings are in place.
    CheckIntegrity();
  }

  public override void InitializeWatcher()
  {
    // Dev variables are registered and then filled from config, and only when the UseDevVariable
    // flag is on.
    if(GameSystem.IsConfigOn("UseDevVariable")) {
      GameSystem.Watcher.RegisterDevVariableGroups();
      GameSystem.Config.ApplyToDevVariable();
    }
  }
	
  public override void InitializeModule()
  {
    ConfigureModuleGroups();
    ConfigureInputModules();
    ConfigureDevModules();
    ConfigureNetworkModules();
    ConfigureViewModules();
    ConfigureLogicModules();
    ConfigurePersonalDevModules();
  }

  private void ConfigureModuleGroups()
  {
    // Service is the base group and MTService sits on top of it; the four game-mode groups sit on
    // top of MTService and share the exclusive tag GameModeGroup.
    ModuleGroup svc = ModuleGroup.Define("Service");
    ModuleGroup mtsvc = ModuleGroup.Define("MTService").TopOf(svc);

    ModuleGroup loading = ModuleGroup.Define("Loading").TopOf(mtsvc).HasExclusiveTag("GameModeGroup");
    ModuleGroup title = ModuleGroup.Define("Title").TopOf(mtsvc).HasExclusiveTag("GameModeGroup");
    ModuleGroup town = ModuleGroup.Define("Town").TopOf(mtsvc).HasExclusiveTag("GameModeGroup");
    ModuleGroup stage = ModuleGroup.Define("Stage").TopOf(mtsvc).HasExclusiveTag("GameModeGroup");
  }
	
  private void ConfigureInputModules()
  {
    GameSystem.RegisterModule(new SceneLoadModule(), ModulePriority.Default);
	  
    // Function keys, letters, arrows and a few control keys are registered in one chained call
    // before the module is added at Early priority, the same priority the joystick module gets.
    InputModule inp = new InputModule();
    inp.RegisterKey(KeyCode.F1).RegisterKey(KeyCode.F2).RegisterKey(KeyCode.F3).RegisterKey(KeyCode.F4).	
      RegisterKey(KeyCode.F5).RegisterKey(KeyCode.F6).RegisterKey(KeyCode.F7).RegisterKey(KeyCode.F8).
      RegisterKey(KeyCode.F9).RegisterKey(KeyCode.F10).
      RegisterKey(KeyCode.F11).RegisterKey(KeyCode.F12)
      .RegisterKey(KeyCode.Z)
      .RegisterKey(KeyCode.X)
      .RegisterKey(KeyCode.T).RegisterKey(KeyCode.Y)
      .RegisterKey(KeyCode.P).RegisterKey(KeyCode.Space).RegisterKey(KeyCode.F)
      .RegisterKey(KeyCode.LeftArrow).RegisterKey(KeyCode.UpArrow).RegisterKey(KeyCode.RightArrow).RegisterKey(KeyCode.DownArrow)
      .RegisterKey(KeyCode.Break).RegisterKey(KeyCode.Escape)
      .RegisterKey(KeyCode.LeftControl)
      .RegisterKey(KeyCode.Comma).RegisterKey(KeyCode.Period)
      ;
    GameSystem.RegisterModule(inp, ModulePriority.Early);

    ContigureJoystickModule();
	  
    // One storage module per model storage type, each a separate generic instance of
    // StorageModule.
    GameSystem.RegisterModule(new StorageModule<MT.Model.BasicStorage>(), ModulePriority.Default);
    GameSystem.RegisterModule(new StorageModule<MT.Model.CostumeStorage>(), ModulePriority.Default);
    GameSystem.RegisterModule(new StorageModule<MT.Model.StoryStorage>(), ModulePriority.Default);
    GameSystem.RegisterModule(new StorageModule<MT.Model.StashStorage>(), ModulePriority.Default);
    GameSystem.RegisterModule(new StorageModule<MT.Model.SyncStorage>(), ModulePriority.Default);

    GameSystem.RegisterModule(new MT.HapticModule(), ModulePriority.Default);
  }

  /// <summary>
  /// Picks one controller profile by platform, checked in the order Windows, iOS, Android, and any
  /// other platform gets the dummy setup; for example, on iOS the MFi setup runs.
  /// </summary>
  private void ContigureJoystickModule()
  {
    JoystickModule joy = new JoystickModule();
    if(UnityPlatform.IsForWindows) {
      JoystickConfig.InitXboxController(joy);
    } else if(UnityPlatform.IsIOS) {
      JoystickConfig.InitMfiGameController(joy);
    } else if(UnityPlatform.IsAndroid) {
      JoystickConfig.InitPs4Controller(joy);
    } else {
      JoystickConfig.InitDummy(joy);
    }
    GameSystem.RegisterModule(joy, ModulePriority.Early);
  }
	
  private void ConfigureNetworkModules()
  {
    GameSystem.RegisterModule(new HttpModule(), ModulePriority.Default);
    GameSystem.RegisterModule(new DLCModule(), ModulePriority.Default);
    GameSystem.RegisterModule(BundleModule.Create(), ModulePriority.Default);
    ToyModule toy = new ToyModule();
    toy.PushSenderId = "YOUR_PUSH_SENDER_ID";
    // Guest login is allowed only on iOS.
    toy.AllowGuest = UnityPlatform.IsIOS;
    toy.AllowPushService = true;
    GameSystem.RegisterModule(toy, ModulePriority.Default);
    GameSystem.RegisterModule(new MT.MeldeDorModule(), ModulePriority.Default);
    // The locale is set after the module is registered and is mapped from the language code held
    // in BasicStorage.
    toy.SetLocale(MT.Model.I18N.GetNPLocale(MT.Model.BasicStorage.GetLangCode()));
    GameSystem.RegisterModule(new MT.SnsImageDownloader(), ModulePriority.Default);
    SSEModule sse = new SSEModule();
    // SSE logging is raised to Verbose or Info only when the SSELog config matches one of those
    // cases, and any other value leaves the module's own level.
    if(GameSystem.IsConfigCase("SSELog", "Verbose")) {
      sse.SseLogLevel = SilvervineServerEngine.LogLevel.Verbose;
    } else if(GameSystem.IsConfigCase("SSELog", "Info")) {
      sse.SseLogLevel = SilvervineServerEngine.LogLevel.Info;
    }
    GameSystem.RegisterModule(sse, ModulePriority.Default);
    GameSystem.RegisterModule(new MT.ServerModule(), ModulePriority.Default);
    GameSystem.RegisterModule(new MT.ConnectionModule(), ModulePriority.Default);
    GameSystem.RegisterModule(new MT.TimeModule(), ModulePriority.Default);
    GameSystem.RegisterModule(new MT.Heart(), ModulePriority.Default);
    GameSystem.RegisterModule(new MT.BatteryPack(), ModulePriority.Default);
    GameSystem.RegisterModule(new MT.InfiniteBooster(), ModulePriority.Default);
    GameSystem.RegisterModule(new MT.InventoryModule(), ModulePriority.Default);
    GameSystem.RegisterModule(new MT.MailModule(), ModulePriority.Default);
    GameSystem.RegisterModule(new MT.StageProgressModule(), ModulePriority.Default);
    GameSystem.RegisterModule(new MT.AttendanceModule(), ModulePriority.Default);
    GameSystem.RegisterModule(new MT.SyncReportModule(), ModulePriority.Default);
    GameSystem.RegisterModule(new MT.SyncBackupModule(), ModulePriority.Default);
    GameSystem.RegisterModule(new MT.LogoutModule(), ModulePriority.Default);
    GameSystem.RegisterModule(new MT.EventModule(), ModulePriority.Default);
    GameSystem.RegisterModule(new MT.NonstopEventDataManager(), ModulePriority.Default);
    GameSystem.RegisterModule(new MT.TailorClassEventModule(), ModulePriority.Default);
   
    // The server dev module is registered only when the debug menu is on.
    if(GameSystem.IsConfigOn("DebugMenu")) {
      GameSystem.RegisterModule(new MT.ServerDevModule(), ModulePriority.Default);
    }
    GameSystem.RegisterModule(new AnalyticsController(), ModulePriority.Default);
    GameSystem.RegisterModule(new MT.BillingModule(), ModulePriority.Default);
  }

  private void ConfigureViewModules()
  {
    GameSystem.RegisterModule(new FpsModule(), ModulePriority.Default);
    GameSystem.RegisterModule(new TransitionModule(), ModulePriority.Default);
    GameSystem.RegisterModule(new InputBlockModule(), ModulePriority.Default);
    GameSystem.RegisterModule(new LogCanvasController(), ModulePriority.Default);
    GameSystem.RegisterModule(new NotificationModule(), ModulePriority.Default);
    GameSystem.RegisterModule(new MT.DialogModule(), ModulePriority.Default);
    GameSystem.RegisterModule(new GrayScaleEffector(), ModulePriority.Default); 
    GameSystem.RegisterModule(new MT.SoundModule(), ModulePriority.Default);
    RegisterAdMobModule();
  }

  private void RegisterAdMobModule()
  {
    AdMobModule mod = new AdMobModule();
    mod.AppIdForAdMob = "YOUR_ADMOB_APP_ID";
    // Rewarded video and interstitial ads are both enabled, and test mode follows the UseTestAd
    // config flag.
    mod.UseRewardBasedVideoAd = true;
    mod.UseInterstitialAd = true;
    mod.EnableTestMode = GameSystem.IsConfigOn("UseTestAd");
    GameSystem.RegisterModule(mod, ModulePriority.Default);
  }

  private void ConfigureLogicModules()
  {
    // 예비 모듈 초기화
    if(MT.Model.GameDB.Initialize() == false) {
      // Startup stops here because the other database loads and the modules below run only after
      // GameDB has initialized.
      throw new Exception("DB를 로드하는데 실패하였습니다.");
    }
    MT.Model.SpineDB.Load();
    MT.Model.StoryQuestDB.Load();
    MT.Model.ClearRewardDB.Load();
    MT.Model.EventRewardDB.Load();
    MT.Model.ColorPresetDB.Load();
    MT.Model.CostumeSaleDB.Load();

    // The stored language string becomes a LangCode enum and is applied to I18N before the logic
    // modules are registered.
    MT.Common.LangCode langCode = StringConv.ToEnum<LangCode>(MT.Model.BasicStorage.LangCode);
    MT.Model.I18N.ChangeLanguage(langCode);

    GameSystem.RegisterModule(new AppStateModule(), ModulePriority.Default);
    GameSystem.RegisterModule(new MT.StageAdjustModule(), ModulePriority.Default);
    GameSystem.RegisterModule(new MT.SpecialOfferModule(), ModulePriority.Default);
    GameSystem.RegisterModule(new MT.Scouter(), ModulePriority.Default);
    GameSystem.RegisterModule(new MT.LocalPushModule(), ModulePriority.Default);
    GameSystem.RegisterModule(new MT.BackKeyModule(), ModulePriority.Default);
  }

  private void ConfigureDevModules()
  {
    GameSystem.RegisterModule(new Melvezo.BuiltInDevCommandModule(), ModulePriority.Default);
    // The GIF module is added only when running inside the Unity editor.
    if(Application.isEditor) {
      GameSystem.RegisterModule(new AniGifModule(), ModulePriority.Default);
    }
    
    if(GameSystem.IsConfigOn("DebugMenu")) { 
      GameSystem.RequireModule<SlackModule>();
      GameSystem.RegisterModule(new DevEnvironmentModule(), ModulePriority.Default);
    }
    
    // The editor command client is set up only on device builds that have both DebugMenu and
    // EnableEditorCommandClient on, and only when BuildHostIP is set.
    if(GameSystem.IsConfigOn("DebugMenu") && GameSystem.IsConfigOn("EnableEditorCommandClient", false) && !Application.isEditor) {
      string host = GameSystem.Config["BuildHostIP"];
      if(!host.IsNullOrEmpty()) {
        // The message log output is registered and the module is added before Open connects to the
        // host on the protocol's default port.
        MessageLogOutput.Register();
        EditorCommandClient ecc = new EditorCommandClient();
        GameSystem.RegisterModule(ecc, ModulePriority.Default);
        ecc.Open(host, EditorCommandProtocol.DEFAULT_PORT);
      }
    }    
  }

  private void ConfigurePersonalDevModules()
  {
    if(!GameSystem.IsConfigOn("PersonalDev")) {
      return;
    }
    PersonalDev.RegisterDevModule();
  }
	
  private void LoadConfigVariables()
  {
    // Config is built in layers: directives and build info first, then CommonConfig, then the
    // variant asset, then the optional PersonalDev asset.
    DirectiveToConfig.Apply();
    ConfigVariables config = GameSystem.Config;

    config.LoadBuildInfoVariables();
	  
    ConfigVariableAsset configVars = Resources.Load<ConfigVariableAsset>("Config/CommonConfig");
    config.Load(configVars, false);

    string variant = config["Variant"];
    // The asset name comes from the Variant value; for example, Variant Live loads
    // Config/VariantConfig_Live.
    ConfigVariableAsset variantConfig = Resources.Load<ConfigVariableAsset>("Config/VariantConfig_" + variant);
    config.Load(variantConfig, false);

    // This check runs after the variant load, so a variant asset can turn PersonalDev on, and a
    // missing PersonalDev asset only logs a warning.
    if(GameSystem.IsConfigOn("PersonalDev")) {
      ConfigVariableAsset pdConfig = Resources.Load<ConfigVariableAsset>("Config/VariantConfig_PersonalDev");
      if(pdConfig!= null) {
        config.Load(pdConfig, false);
      } else {
        Debug.LogWarning("There exist No VariantConfig_PersonalDev.asset");
      }
    }
  }

  private void CheckIntegrity() 
  {
    // The check runs only on non-editor builds whose Variant is Live.
    if(UnityPlatform.IsEditor) {
      return;
    }
    if(GameSystem.IsConfigCase("Variant", "Live")) {
      // The timer measures how long the genuine check takes, and the result is logged in seconds.
      Timer timer = new Timer();
      if(Application.genuineCheckAvailable) {
        // An altered package stops startup by throwing; where the platform cannot run the check,
        // it only logs and goes on.
        if(!Application.genuine) {
          Debug.LogError("CheckIntegrity: package altered!!");
          throw new Exception("Package integrity is invalid");
        }
        Debug.Log("CheckIntegrity: " + timer.Elapsed + "s.");
      } else {
        Debug.Log("CheckIntegrity: Not avaiable");
      }
    }
  }

  private void ConfigureLogger() 
  {
    // Storage and Unity outputs are always registered, while the file and sheet outputs each need
    // their own config flag.
    StorageLogOutput.Register(50);
    UnityLogOutput.Register();
    
    if (GameSystem.IsConfigOn("EnableFileLog", false)) {
      // The log file path is made absolute from the project-relative Logs/Log.txt.
      FileLogOutput.Register(UnityPath.ProjectToFullPath("Logs/Log.txt"), true);
    }
    
    if(GameSystem.IsConfigOn("EnableSheetLog", false)) {
      SheetLogOutput.Register("https://script.google.com/macros/s/YOUR_SHEET_LOG_SCRIPT_ID/exec", null);
    }
  }

  private void ConfigureDebugEnvironment()
  {
    // All three command manager switches follow the single DebugMenu flag.
    GameSystem.CommandManager.IsEnabled = GameSystem.IsConfigOn("DebugMenu");
    GameSystem.CommandManager.UseKeyBind = GameSystem.IsConfigOn("DebugMenu");
    GameSystem.CommandManager.UseClickBind = GameSystem.IsConfigOn("DebugMenu");
  }

  private void ConfigureLibraries()
  {
    // DOTween is set up with room for 100 tweeners and 40 sequences.
    DOTween.Init().SetCapacity(100, 40);
  }

  private void Configure60Fps()
  {
    // WebGL keeps its default frame rate, and every platform keeps running in the background.
    if(!UnityPlatform.IsForWebGL) {
      Application.targetFrameRate = 60;
    }
    Application.runInBackground = true;
  }

  private void ConfigureRuntimeScript()
  {
    // MinSourceModTime holds a DateTime binary value as text; an empty or missing value skips
    // this, and long.Parse throws on non-numeric text.
    string minModTicks = GameSystem.Config.Get("MinSourceModTime");
    if(!minModTicks.IsNullOrEmpty()) {
      DateTime minTime = DateTime.FromBinary(long.Parse(minModTicks));
      GameSystem.RuntimeAssembly.MinInputModTime = minTime;
    }

    // The minimum modification time is set before the runtime assembly is initialized with these
    // script settings.
    MTDllSetting dllSetting = new MTDllSetting();
    GameSystem.RuntimeAssembly.Initialize(dllSetting);
  }

}

/// <summary>
/// Runtime script settings rooted at MT/RuntimeScripts, with all domain references added in the
/// constructor.
/// </summary>
public class MTDllSetting : RuntimeScriptDllSetting
{
  public MTDllSetting() : base("MT/RuntimeScripts")
  {
    PrepareReferences();
  }

  private void PrepareReferences()
  {
    AddAllDomainReferences();
  }

}
