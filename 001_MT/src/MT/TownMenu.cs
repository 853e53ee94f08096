/*
 * Owns the town menu canvas and every menu button on it, and routes visibility and enable requests
 * to them. Registration sets up each menu, lists them, disables all buttons under the "TownMenu"
 * tag and pushes the starting menu depth; the town tutorial's begin re-enables them. MenuType is a
 * flag set: each request carries masks, and each menu reads its own MenuType bit under the given
 * tag. A stack of MenuDepth values, cast to MenuType masks, adds a "ByDepth" visibility layer that
 * switches as the player enters or leaves one region.
 */
using System.Collections;
using System.Collections.Generic;
using Melvezo;
using MT.Model;
using UnityEngine;
using UnityEngine.UI;

namespace MT
{
    public class TownMenu: Module
    {
        /// <summary>
        /// Request to show the menus whose flags are in VisibleStatus and hide the rest under Tag;
        /// ForcedVisibleStatus is passed as a second mask, and ChangeEnable applies both masks to
        /// button enabling too.
        /// </summary>
        public class SetVisibleCall : MessageBase
        {
            /// <summary>
            /// Defaults to every menu.
            /// </summary>
            public MenuType VisibleStatus = MenuType.All;
            
            public string Tag;
            public MenuType ForcedVisibleStatus;
            public bool IsInstant;
            public bool ChangeEnable;
        }

        public class RefreshMenuVisibleCall : MessageBase
        {
            public bool IsInstant;
        }
        
        public class SetEnableCall : MessageBase
        {
            public MenuType EnableStatus = MenuType.All;
            public string Tag;
            public MenuType ForcedEnableStatus;
        }

        /// <summary>
        /// Dispatched after each SetVisibleCall is applied.
        /// </summary>
        public class MenuVisibleStateChanged : MessageBase
        {
            public MenuType VisibleStatus;
        }
        
        // properties
        public MenuType CurrentEnableStatus { get; private set; }

        [SceneObject("UIRoot/TownMenuCanvas")] 
        private RectTransform canvasTr = default;

        [Injection] private TownModule townModule = default;
        // menus
        private GameSettingMenu gameSettingMenu = new GameSettingMenu();
        private StoryQuestMenu storyQuestMenu = new StoryQuestMenu();
        private WorldMapMenu worldMapMenu = new WorldMapMenu();
        private WardrobeMenu wardrobeMenu = new WardrobeMenu();
        private PlayStageMenu playStageMenu = new PlayStageMenu();
        private PlayRepeatStageMenu playRepeatStageMenu = new PlayRepeatStageMenu();
        private FriendsHeartMenu friendsHeartMenu = new FriendsHeartMenu();
        private OfferGroupMenu offerGroupMenu = new OfferGroupMenu();
        private ButterflyCollectingEventMenu butterflyCollectingEventMenu = new ButterflyCollectingEventMenu();
        private LimitedCostumeMenu limitedCostumeMenu = new LimitedCostumeMenu();
        private NonstopEventMenu nonstopEventMenu = new NonstopEventMenu();
        private NonstopEventInfoMenu nonstopEventInfoMenu = new NonstopEventInfoMenu();
        private PlayNonstopEventMenu playNonstopEventMenu = new PlayNonstopEventMenu();
        private BackMenu backMenu = new BackMenu();
        private OfferwallMenu offerwallMenu = new OfferwallMenu();
        private TicketMachineMenu ticketMachineMenu = new TicketMachineMenu();
        
        /// <summary>
        /// Every setup-time, update, refresh and cleanup loop goes through this list, so a menu
        /// field not added here gets none of them.
        /// </summary>
        private List<MenuEntity> menuEntities = new List<MenuEntity>();

        // other members
        private Stack<MenuDepth> menuDepth = new Stack<MenuDepth>();
        /// <summary>
        /// True from registration until the first tutorial begin; it ensures the buttons disabled
        /// at registration are re-enabled only once.
        /// </summary>
        private bool isBlockButtonsBySelf = false;

        public override void OnRegistered()
        {
            gameSettingMenu.Setup();
            storyQuestMenu.Setup();
            worldMapMenu.Setup();
            wardrobeMenu.Setup();
            playStageMenu.Setup();
            playRepeatStageMenu.Setup();
            friendsHeartMenu.Setup();
            offerGroupMenu.Setup();
            butterflyCollectingEventMenu.Setup();
            limitedCostumeMenu.Setup();
            nonstopEventMenu.Setup();
            nonstopEventInfoMenu.Setup();
            playNonstopEventMenu.Setup();
            backMenu.Setup();
            offerwallMenu.Setup();
            ticketMachineMenu.Setup();

            // Menus are set up before being collected, and the list order is the order of every
            // later loop.
            menuEntities.Add(gameSettingMenu);
            menuEntities.Add(storyQuestMenu);
            menuEntities.Add(worldMapMenu);
            menuEntities.Add(wardrobeMenu);
            menuEntities.Add(playStageMenu);
            menuEntities.Add(playRepeatStageMenu);
            menuEntities.Add(friendsHeartMenu);
            menuEntities.Add(offerGroupMenu);
            menuEntities.Add(butterflyCollectingEventMenu);
            menuEntities.Add(limitedCostumeMenu);
            menuEntities.Add(nonstopEventMenu);
            menuEntities.Add(nonstopEventInfoMenu);
            menuEntities.Add(playNonstopEventMenu);
            menuEntities.Add(backMenu);
            menuEntities.Add(offerwallMenu);
            menuEntities.Add(ticketMachineMenu);

            isBlockButtonsBySelf = true;
            // Must follow the list fill, because SetEnableMenuButtons and the depth push act only
            // on listed menus.
            SetEnableMenuButtons("TownMenu", MenuType.None, MenuType.None);
            InitializeMenuDepth();
            canvasTr.SetActive(true);
        }

        public override void Update()
        {
            foreach (var menu in menuEntities)
            {
                menu.Update();
            }
        }

        public override void OnUnregistering()
        {
            // Clearing the list after cleanup leaves Update and every refresh with nothing to act
            // on.
            canvasTr.SetActive(false);
            foreach (var menu in menuEntities)
            {
                menu.Cleanup();
            }
            menuEntities.Clear();
        }

        [Handler]
        private void Handler(SetVisibleCall msg)
        {
            SetVisibleStatus(msg.Tag, msg.VisibleStatus, msg.ForcedVisibleStatus, msg.IsInstant, msg.ChangeEnable);
        }

        [Handler]
        private void Handler(RefreshMenuVisibleCall msg)
        {
            RefreshMenuVisible();
        }

        /// <summary>
        /// A repeat stage unlock can change both which menus qualify and which buttons may be
        /// enabled, so both are refreshed.
        /// </summary>
        [Handler]
        private void Handler(StageProgressModule.RepeatStageUnlocked msg)
        {
            RefreshMenuVisible();
            RefreshEnable();
        }

        [Handler]
        private void Handler(ButterflyCollectingEventModule.StateChanged msg)
        {
            RefreshMenuVisible();
        }
        
        [Handler]
        private void Handler(SetEnableCall msg)
        {
            SetEnableMenuButtons(msg.Tag, msg.EnableStatus, msg.ForcedEnableStatus);
        }

        [Handler]
        private void Handler(WorldMapModule.RegionUpdating msg)
        {
            // Entering the region with the id compared here pushes the NonstopEvent depth and
            // leaving it pops that depth; moves that stay inside or outside change nothing.
            if (msg.Before != "JustinStudio" && msg.After == "JustinStudio")
            {
                PushMenuDepth(MenuDepth.NonstopEvent);
            }
            else if (msg.Before == "JustinStudio" && msg.After != "JustinStudio")
            {
                PopMenuDepth(MenuDepth.NonstopEvent);
            }
        }

        [Handler]
        private void Handler(TownTutorial.Begin msg)
        {
            if (isBlockButtonsBySelf)
            {
                isBlockButtonsBySelf = false;
                // Re-enables all buttons under the same "TownMenu" tag that registration used to
                // disable them.
                SetEnableMenuButtons("TownMenu", MenuType.All, MenuType.None);
            }
        }

        [Handler]
        private void Handler(TownTutorial.End msg)
        {
            // Activates the settings menu through SetActiveDirectly instead of a tagged request.
            gameSettingMenu.SetActiveDirectly(true);
        }

        public static Transform GetStoryQuestButton()
        {
            var module = GameSystem.FindModule<TownMenu>();
            // Returns null when no TownMenu module is registered.
            return module?.storyQuestMenu.RectTr.transform;
        }
        
        public MenuEntity.State GetMenuState(MenuType menuType)
        {
            foreach (var menu in menuEntities)
            {
                if (menu.MenuType == menuType)
                    return menu.GetCurrentState();
            }

            // A menu type with no listed entity reports Hide.
            return MenuEntity.State.Hide;
        }
        
        private void SetVisibleStatus(string tag, MenuType visibleStatus, MenuType forcedVisibleStatus, bool isInstant, bool changeEnable = false)
        {
            foreach (var menu in menuEntities)
            {
                // Each menu reads only its own bit from the masks; e.g. with VisibleStatus =
                // PlayStage | StoryQuest, those two get true and every other menu false under the
                // same tag.
                menu.SetVisible(tag, visibleStatus.HasFlag(menu.MenuType), forcedVisibleStatus.HasFlag(menu.MenuType), isInstant);
            }
            
            if (changeEnable)
                SetEnableMenuButtons(tag, visibleStatus, forcedVisibleStatus);
            
            // The event carries the requested mask, not the forced one.
            new MenuVisibleStateChanged {VisibleStatus = visibleStatus}.Dispatch();
        }
        
        private void SetEnableMenuButtons(string tag, MenuType enableType, MenuType forcedEnableType)
        {
            // Stored before the loop, so readers see the mask being applied.
            CurrentEnableStatus = enableType;
            foreach (var menu in menuEntities)
            {
                menu.SetEnable(tag, enableType.HasFlag(menu.MenuType), forcedEnableType.HasFlag(menu.MenuType));
            }
        }
        
        private void RefreshMenuVisible(bool instant = false)
        {
            foreach (var menu in menuEntities)
            {
                menu.RefreshVisible(instant);
            }
        }
        
        private void RefreshEnable()
        {
            foreach (var menu in menuEntities)
            {
                menu.RefreshEnable();
            }
        }
        
        private void PushMenuDepth(MenuDepth depth, bool isInstant = false)
        {
            // A depth already on the stack is ignored, so entering the region twice does not push
            // it twice.
            if (menuDepth.Contains(depth))
            {
                return;
            }

            // The current top's layer is cleared before the new one is applied; depths do not
            // combine, and only the top depth's mask counts.
            if (0 < menuDepth.Count)
                RemoveDepthFlag();
            menuDepth.Push(depth);
            // The MenuDepth value is used directly as a MenuType mask naming the menus visible at
            // that depth.
            AddDepthFlag((MenuType) depth);
            RefreshMenuVisible(isInstant);
        }
        
        private void PopMenuDepth(MenuDepth depth, bool isInstant = false)
        {
            // Only the depth on top can be popped; a request for any other depth is ignored.
            if (menuDepth.Peek() != depth)
            {
                return;
            }

            RemoveDepthFlag();
            menuDepth.Pop();
            // After popping, the previous depth's mask is restored, e.g. leaving the region
            // returns from the NonstopEvent mask to the Default one.
            if (0 < menuDepth.Count)
                AddDepthFlag((MenuType) menuDepth.Peek());
            RefreshMenuVisible(isInstant);
        }

        private void AddDepthFlag(MenuType menuType)
        {
            foreach (var menu in menuEntities)
            {
                // Writes the depth layer under the fixed "ByDepth" tag, instantly, with nothing
                // forced.
                menu.SetVisible("ByDepth", menuType.HasFlag(menu.MenuType), false, isInstant: true);
            }
        }
        
        private void RemoveDepthFlag()
        {
            foreach (var menu in menuEntities)
            {
                // Resets the layer to visible for every menu, so only the next AddDepthFlag
                // decides it.
                menu.SetVisible("ByDepth", true, false, isInstant: true);
            }
        }

        private void InitializeMenuDepth()
        {
            // Default goes in first as the bottom of the stack; a player already in the region at
            // registration gets NonstopEvent on top, both applied instantly.
            PushMenuDepth(MenuDepth.Default, true);
            if(townModule.GetCurrentRegionId() == "JustinStudio")
                PushMenuDepth(MenuDepth.NonstopEvent, true);
        }
        
        /// <summary>
        /// Dev command that asks each listed menu to print its current state.
        /// </summary>
        [DevCommand("MT TOWN", "타운 메뉴 상태 로그")]
        private void PrintCurrentState()
        {
            foreach (var menu in menuEntities)
            {
                menu.PrintCurrentState();
            }
        }
    }
}
