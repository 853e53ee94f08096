/*
 * Builds and tears down the set of per-stage subsystems as one domain. Setup fills StageData from
 * the play info, then sets up each subsystem in a fixed order and registers the stage builder
 * module by name. It announces the domain and closes setup last. Cleanup announces itself first,
 * then clears every stage entity type and removes the builder module.
 */
using Melvezo;

namespace MT
{
    public class StageDomain : Domain
    {
        /// <summary>
        /// Carries the domain so listeners can reach its subsystems once they are set up.
        /// </summary>
        public class Initialized : MessageBase
        {
            public StageDomain Domain;
        }

        /// <summary>
        /// Dispatched before any entity is cleared, so listeners can still see stage entities.
        /// </summary>
        public class CleaningUp : MessageBase
        {

        }

        [DomainSetup]
        public StageData StageData = new StageData();
        [DomainSetup]
        public TurnCounter TurnCounter = new TurnCounter();
        [DomainSetup]
        public Grid Grid = new Grid();
        [DomainSetup]
        public TileCounter TileCounter = new TileCounter();
        [DomainSetup]
        public DifficultyController DifficultyController = new DifficultyController();
        [DomainSetup]
        public Background Background = new Background();
        [DomainSetup]
        public Frame Frame = new Frame();
        [DomainSetup]
        public Gravity Gravity = new Gravity();
        [DomainSetup]
        public MatchTester MatchTester = new MatchTester();
        [DomainSetup]
        public SwapMatchRemover SwapMatchRemover = new SwapMatchRemover();
        [DomainSetup]
        public Adviser Adviser = new Adviser();
        [DomainSetup]
        public Judge Judge = new Judge();
        [DomainSetup]
        public CoffeeChecker CoffeeChecker = new CoffeeChecker();
        [DomainSetup]
        public Muffler Muffler = new Muffler();
        [DomainSetup]
        public Wire Wire = new Wire();
        [DomainSetup]
        public GiftBox GiftBox = new GiftBox();
        [DomainSetup]
        public BombSpawner BombSpawner = new BombSpawner();
        [DomainSetup]
        public StageCameraController CameraController = new StageCameraController();
        [DomainSetup]
        public Focusing Focusing = new Focusing();
        [DomainSetup]
        public StageTutorial StageTutorial = new StageTutorial();
        [DomainSetup]
        public GravityWave GravityWave = new GravityWave();
        [DomainSetup]
        public ButterflyControlTower ButterflyControlTower = new ButterflyControlTower();

        /// <summary>
        /// The stage is both set up with the domain and marked as the domain's pulser.
        /// </summary>
        [DomainSetup]
        [Pulser]
        public Stage Stage = new Stage();

        [DomainSetup]
        public FlowControl FlowControl = new FlowControl();

        /// <summary>
        /// BeginSetup and EndSetup bracket every step. StageData is set up first because it is the
        /// only one given the play info, and Stage and FlowControl follow every other subsystem.
        /// Initialized is dispatched after the builder module is registered and before EndSetup.
        /// </summary>
        public void Setup(StagePlayInfo playInfo)
        {
            BeginSetup();

            StageData.Setup(playInfo);
            TurnCounter.Setup();
            Grid.Setup();
            TileCounter.Setup();
            DifficultyController.Setup();
            Background.Setup();
            Frame.Setup();
            Gravity.Setup();
            MatchTester.Setup();
            SwapMatchRemover.Setup();
            Adviser.Setup();
            Judge.Setup();
            CoffeeChecker.Setup();
            Muffler.Setup();
            Wire.Setup();
            GiftBox.Setup();
            BombSpawner.Setup();
            CameraController.Setup();
            Focusing.Setup();
            StageTutorial.Setup();
            GravityWave.Setup();
            ButterflyControlTower.Setup();

            Stage.Setup();

            FlowControl.Setup();

            // Registered by type name string, and removed by the same name in OnCleanup.
            GameSystem.DynamicRegisterModule("MT.StageBuilder", ModulePriority.Default);

            new Initialized { Domain = this }.Dispatch();
            EndSetup();
        }

        /// <summary>
        /// Entities are cleared by type before the builder module is unregistered, the reverse of
        /// Setup, where the builder is registered last.
        /// </summary>
        protected override void OnCleanup()
        {
            new CleaningUp().Dispatch();

            EntitySystem.Cleanup<Objective>();
            EntitySystem.Cleanup<Tile>();
            EntitySystem.Cleanup<Match>();
            EntitySystem.Cleanup<Bomb>();
            EntitySystem.Cleanup<Generator>();
            EntitySystem.Cleanup<Vent>();
            EntitySystem.Cleanup<Portal>();
            EntitySystem.Cleanup<Gimmick>();
            EntitySystem.Cleanup<FXPlayer>();
            EntitySystem.Cleanup<TileLight>();
            EntitySystem.Cleanup<CubeBooster>();
            GameSystem.DynamicUnregisterModule("MT.StageBuilder");
        }
    }
}
