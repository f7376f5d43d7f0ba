// The exported subset of the game's content: one map with its weathers and cabin layouts, the intro,
// outro and hunter cinematics, and the assets, classes, animations, widgets and sounds listed below,
// each named by exact package path or class name.
internal static class Mvp
{
    /// <summary>
    /// Package path of the one playable level. The weather sublevels, the four cabin layouts and
    /// the intro, outro and hunter levels all sit in the same /Game/Maps/CrystalLake_Small folder,
    /// but none of them is built from this constant. Moving the map therefore means editing each of
    /// those paths by hand.
    /// </summary>
    public const string Map = "/Game/Maps/CrystalLake_Small/CrystalLake_Small";
    /// <summary>
    /// Two weather sublevel paths, rain off first and rain on second. Unlike Layouts, they are
    /// written out in full rather than built. Like Map, they are plain package paths with no
    /// trailing .ObjectName part.
    /// </summary>
    public static readonly string[] Weathers = ["/Game/Maps/CrystalLake_Small/CLsm_RainOff", "/Game/Maps/CrystalLake_Small/CLsm_RainOn"];
    // The cabin building's four layouts (SL1..SL4).
    public static readonly string[] Layouts = Enumerable.Range(1, 4).Select(i => $"/Game/Maps/CrystalLake_Small/CLsm_Design_SL{i}").ToArray();
    /// <summary>
    /// Intro cinematic level. Sequences lists its cinematics in intro, outro, hunter order, which
    /// matches the order of these three level constants, so this level goes with the first
    /// Sequences entry.
    /// </summary>
    public const string IntroLevel = "/Game/Maps/CrystalLake_Small/CLsm_IntroCinematic";
    /// <summary>
    /// Outro cinematic level, which goes with the second Sequences entry. It is a bare package path
    /// in the map's folder, like the intro and hunter levels.
    /// </summary>
    public const string OutroLevel = "/Game/Maps/CrystalLake_Small/CLsm_OutroCinematic";
    /// <summary>
    /// Hunter level, which goes with the third Sequences entry.
    /// </summary>
    public const string HunterLevel = "/Game/Maps/CrystalLake_Small/CLsm_Hunter";
    /// <summary>
    /// Three sequence paths in intro, outro, hunter order. They begin with SummerCamp/Content/
    /// rather than the /Game/ prefix used by the other paths in this class. Code that mixes them
    /// with the /Game lists must handle both forms.
    /// </summary>
    public static readonly string[] Sequences =
    [
        "SummerCamp/Content/Cinematics/NewCinematics/Intro_New_Masters/Intro/CrystalLakeSmall/CLSM_Intro_Master_JTS",
        "SummerCamp/Content/Cinematics/NewCinematics/Outro_New/CrystalLakeSmall/CLSM_Outro_JTS",
        // the hunter cinematic
        "SummerCamp/Content/Cinematics/NewCinematics/Hunter_Cines/CrystalLakeSmall/Hunter_CLSmall",
    ];
    /// <summary>
    /// Single asset package paths: textures, character and prop meshes, colour grades and
    /// materials. The CarMesh entry works even though CarMesh is declared much further down,
    /// because a const is substituted by the compiler at this spot. A static readonly field used
    /// here would still be null when this initializer runs, since static field initializers run in
    /// textual order.
    /// </summary>
    public static readonly string[] Assets =
    [
        "/Game/Art/Textures/LightFunctionTest",
        "/Game/Lighting/LightFunctions/T_LightFunction_CarHeadlights_01", // car-headlight light function
        "/Game/Characters/Counselors/Athlete/Meshes/Body/Athlete_Body", // player mesh
        "/Game/Characters/Counselors/Athlete/Meshes/Body/Athlete_Face",
        "/Game/Characters/Counselors/Athlete/Meshes/Body/Athlete_Hair_SM",
        "/Game/Characters/Killers/Jason/J2/Mesh/Skeletal/Jason_SackHead", // killer mesh
        "/Game/Characters/Killers/Jason/J2/Mesh/Skeletal/J2_Mask",
        "/Game/Characters/Killers/Jason/J2/Mesh/Skeletal/j2_Hair",
        CarMesh, // car mesh
        "/Game/Props/Manmade/Vehicles/Vehicle_battery_01",
        "/Game/Props/Manmade/LivingRoom/S_LivingRoom_GasCan_Red_01", // gas can prop
        "/Game/Props/Pickups/S_Pickup_Vehicle_Keys_01", // car keys prop
        "/Game/Effects/Textures/PostProcess/T_Vignette_Simple_01", // vignette texture
        "/Game/Effects/ColorGrades/CG_Stalk_B", "/Game/Effects/ColorGrades/CG_Sense", // stalk and sense colour grades
        "/Game/Effects/Textures/PostProcess/Stun4", "/Game/Effects/Textures/PostProcess/Stun2", // stun post-process textures
        "/Game/Effects/Textures/smoke/T_Wispy_Smoke_Tiled_01",
        "/Game/Characters/Killers/Jason/J2/Textures/Jason_V2_Pick_Axe_Diffuse", // J2's pickaxe textures
        "/Game/Characters/Killers/Jason/J2/Textures/Jason_V2_Pick_Axe_Normal",
        "/Game/Characters/Killers/Jason/J2/Textures/Jason_V2_Pick_Axe_RMA",
        "/Game/Characters/Killers/Jason/J7/Textures/machete_source", // J7's machete textures (diffuse/metalness/roughness)
        "/Game/Characters/Killers/Jason/J7/Textures/machete_metalness",
        "/Game/Characters/Killers/Jason/J7/Textures/machete_roughness",
        "/Game/Characters/Killers/Jason/J3/Textures/Jason_V3_Axe_Diffuse", // J3's axe textures
        "/Game/Characters/Killers/Jason/J3/Textures/Jason_V3_Axe_Normal",
        "/Game/Characters/Killers/Jason/J3/Textures/Jason_V3_Axe_RMA",
        "/Game/Characters/Killers/Jason/J4/Textures/T_Jason_V4_PigSplitter_D", // J4's pig-splitter textures
        "/Game/Characters/Killers/Jason/J4/Textures/T_Jason_V4_PigSplitter_N",
        "/Game/Characters/Killers/Jason/J4/Textures/T_Jason_V4_PigSplitter_RMA",
        "/Game/Characters/Killers/Jason/J5/Textures/T_Jason_V5_Shears_D", // J5's shears textures
        "/Game/Characters/Killers/Jason/J5/Textures/T_Jason_V5_Shears_N",
        "/Game/Characters/Killers/Jason/J5/Textures/T_Jason_V5_Shears_RMA",
        "/Game/Props/Weapons/Spear/T_Weapon_Spear_02_D", // spear textures
        "/Game/Props/Weapons/Spear/T_Weapon_Spear_02_N",
        "/Game/Props/Weapons/Spear/T_Weapon_Spear_02_RMA",
        "/Game/Characters/Killers/Jason/J8/Textures/T_Jason_V8_FireAxe_D", // J8's fire-axe textures
        "/Game/Characters/Killers/Jason/J8/Textures/T_Jason_V8_FireAxe_N",
        "/Game/Characters/Killers/Jason/J8/Textures/T_Jason_V8_FireAxe_RMA",
        "/Game/Props/Interactive/S_Interactive_TelephoneBox_01_Broken", // the phone box's broken mesh
        "/Game/Props/Interactive/M_Interactive_TelephoneBox_01_Emissive_Blue", // the phone box's emissive material
    ];
    // Gameplay blueprint classes.
    public static readonly string[] Classes =
    [
        "CarKeys_C", "Chevette_FrontWheel_C", "Chevette_BackWheel_C",
        "Police_C",
        "ThrowingKnife_C", "KillerTrap_C",
        // weapon classes
        "PickAxe_C", "Machete_C", "Axe_C", "FireAxe_C", "Battleaxe_C", "Spear_C", "PigSplitter_C", "Shears_C",
        "SCZeus_BP_C",
        "Underwater_GrabKill_C", "KillerWaterImage_C",
        // grab-kill blueprints
        "Pickaxe_ThroatHack_GrabKill_C", "Pickaxe_Canopener_GrabKill_C", "PickAxe_CurbStomp_GrabKill_C",
        "PickAxe_SweepTheLeg_GrabKill_C", "PickAxe_TopPopper_GrabKill_C", "Choke_GrabKill_C",
        "Axe_CrotchChop_GrabKill_C", "PigSplitter_TheJarvis_GrabKill_C", "Shears_LastBreath_GrabKill_C",
        "Spear_KnockDown_GrabKill_C", "Machete_Eviscerate_GrabKill_C", "Fireaxe_Doubletap_GrabKill_C",
        // the killer's death and the mask pickups
        "JasonDeath_C", "J2_MaskPickup_C", "J3_MaskPickup_C", "J4_MaskPickup_C", "J5_MaskPickup_C",
        "J6_MaskPickup_C", "J7_MaskPickup_C", "J8_MaskPickup_C",
    ];
    /// <summary>
    /// Prefix of the shared counselor animation folder. CounselorAnims and CounselorKills
    /// interpolate it, and because it is a const its value is fixed at compile time, so those uses
    /// do not depend on where it is declared. Many literal paths in Montages and CounselorAnims
    /// spell out the same prefix by hand. Changing this string alone leaves those literals
    /// untouched.
    /// </summary>
    private const string Shared = "/Game/Characters/Counselors/Base/Shared";
    // Shared montages: dodges, stumbles, the killer's wall smash and grab entry, and the counselor swings and recoils.
    public static readonly string[] Montages =
    [
        "/Game/Characters/Counselors/Base/Shared/Combat/Dodge/AM_combat_stand_Dodge_Left",
        "/Game/Characters/Counselors/Base/Shared/Combat/Dodge/AM_combat_stand_Dodge_Right",
        "/Game/Characters/Counselors/Base/Shared/Combat/Dodge/AM_combat_stand_dodge_back",
        "/Game/Characters/Counselors/Base/Shared/Stumble/AM_normal_stand_run_stumble_short",
        "/Game/Characters/Counselors/Base/Shared/Stumble/AM_normal_stand_sprint_stumble_short",
        "/Game/Characters/Killers/Jason/Base/Animation/Abilities/AM_Jason_uber_stand_wall_smash_02",
        "/Game/Characters/Killers/Jason/Base/Animation/Grab/AM_Jason_Enter_Grab_Montage",
        // melee swing and recoil montages
        "/Game/Characters/Counselors/Base/Female/Animation/Combat/Swings/AM_F_combat_stand_2h_axe_attack_light",
        "/Game/Characters/Counselors/Base/Female/Animation/Combat/Swings/AM_F_combat_stand_2h_axe_attack_heavy",
        "/Game/Characters/Counselors/Base/Female/Animation/Combat/Swings/AM_F_combat_stand_1h_attack_light",
        "/Game/Characters/Counselors/Base/Female/Animation/Combat/Swings/AM_F_combat_stand_1h_attack_heavy",
        "/Game/Characters/Counselors/Base/Female/Animation/Combat/Swings/AM_F_combat_stand_2h_Light_Recoil",
        "/Game/Characters/Counselors/Base/Female/Animation/Combat/Swings/AM_F_combat_stand_2h_Heavy_Recoil",
        "/Game/Characters/Counselors/Base/Female/Animation/Combat/Swings/AM_F_combat_stand_1h_Light_Recoil",
        "/Game/Characters/Counselors/Base/Female/Animation/Combat/Swings/AM_F_combat_stand_1h_Heavy_Recoil",
    ];
    /// <summary>
    /// Package path of the Athlete counselor. Assets holds that same character's body, face and
    /// hair meshes, and Athlete is also the first name in Counselors.
    /// </summary>
    public const string Counselor = "/Game/Characters/Counselors/Athlete/Athlete_Counselor";
    // The game's UMG widgets: HUD, lobby, match-end screens, menus, minimap and interaction icons.
    public static readonly string[] Widgets =
    [
        // HUD
        "/Game/UI/HUD/Counselor/CounselorHUDWidget", "/Game/UI/HUD/Counselor/SC_InventoryItem_Widget",
        "/Game/UI/HUD/Counselor/SCBreathWidget", "/Game/UI/HUD/XPLineWidget",
        "/Game/UI/Interact/SCInteractMinigame_Widget", "/Game/UI/HUD/SC_WiggleMinigame_Widget",
        "/Game/UI/HUD/Killer/KillerHUDWidget", "/Game/UI/HUD/Killer/AbilityAvailable",
        "/Game/UI/HUD/Minimap/Morph_Area_Cursor", "/Game/UI/HUD/Minimap/Morph_Area_Bad_Cursor",
        "/Game/UI/HUD/Spectator/SpectatorHUDWidget",
        // lobby and the victory/defeat screens
        "/Game/UI/Lobby/LobbyWidget", "/Game/UI/Lobby/LobbyPlayerListItem",
        "/Game/UI/Menu/MatchEnd/MatchEnd", "/Game/UI/Menu/MatchEnd/MatchEndLine", "/Game/UI/Menu/MatchEnd/MatchEnd_Badges",
        // scoreboard
        "/Game/UI/HUD/Scoreboard/ScoreboardWidget", "/Game/UI/HUD/Scoreboard/ScoreboardPlayerListItem",
        "/Game/UI/Controls/Player/CharacterSelectButtonWidget",
        // counselor customization menus
        "/Game/UI/Menu/Character/Counselor/Counselor_Menu", "/Game/UI/Menu/Character/Counselor/Counselor_Wardrobe_Menu",
        "/Game/UI/Menu/Character/Counselor/Counselor_Outfit_List", "/Game/UI/Menu/Character/Counselor/Counselor_Outfit_Button",
        "/Game/UI/Menu/Character/Counselor/Counselor_Slot_Button",
        "/Game/UI/Menu/Character/Counselor/Counselor_Slot_01_Swatch_List", "/Game/UI/Menu/Character/Counselor/Counselor_Slot_02_Swatch_List",
        "/Game/UI/Menu/Character/Counselor/Counselor_Slot_03_Swatch_List", "/Game/UI/Menu/Character/Counselor/Counselor_Swatch_Button",
        "/Game/UI/Menu/Character/Counselor/Counselor_Emote_Select", "/Game/UI/Menu/Character/Counselor/EmoteIcon",
        "/Game/UI/Menu/Character/Counselor/Counselor_Emote_Menu", "/Game/UI/Menu/Character/Counselor/Counselor_Emote_Panel",
        "/Game/UI/Menu/Character/Counselor/EmoteButtonLarge",
        // perks menu
        "/Game/UI/Menu/Character/Counselor/Counselor_Perk_Menu", "/Game/UI/Menu/Character/Counselor/PerkButton",
        "/Game/UI/Menu/Character/Counselor/PerkButtonLarge",
        // audio settings screen and its slider/checkbox rows
        "/Game/UI/Menu/Settings/AudioSettingsMenuWidget", "/Game/UI/Menu/Settings/Controls/SettingsOptionSliderWidget",
        "/Game/UI/Menu/Settings/Controls/SettingsOptionBooleanWidget",
        // killer customization menus
        "/Game/UI/Menu/Character/Killer/Jason_Select_Widget", "/Game/UI/Menu/Character/Killer/Attribute_Display",
        "/Game/UI/Menu/Character/Killer/Kill_Select_Widget", "/Game/UI/Menu/Character/Killer/GrabKillButtonLarge",
        "/Game/UI/Menu/Character/Killer/WeaponSelectionMenu", "/Game/UI/Menu/Character/Killer/KillerWeaponListItem",
        // player controls
        "/Game/UI/Controls/Player/PlayerPingDisplayWidget", "/Game/UI/Controls/Player/PlayerSpeakIconMuteButton",
        "/Game/UI/Controls/ActionDisplay",
        // minimap icons
        "/Game/UI/HUD/Minimap/SC_Cabin_Widget", "/Game/UI/HUD/Minimap/SC_Bathroom_Widget", "/Game/UI/HUD/Minimap/SC_BoatHouse_Widget",
        "/Game/UI/HUD/Minimap/SC_Garage_Widget", "/Game/UI/HUD/Minimap/SC_Camp_Widget", "/Game/UI/HUD/Minimap/SC_CarLoc_Widget",
        "/Game/UI/HUD/Minimap/SC_PoliceRescue_Widget", "/Game/UI/HUD/Minimap/SC_Killer_Cabin_Widget",
        "/Game/UI/HUD/Minimap/SC_Killer_BathroomBlock_Widget", "/Game/UI/HUD/Minimap/SC_Killer_BoatHouse_Widget",
        "/Game/UI/HUD/Minimap/SC_Killer_Garage_Widget", "/Game/UI/HUD/Minimap/SC_JasonShack_Killer_Widget",
        "/Game/UI/HUD/Minimap/SC_Killer_Camp_Widget", "/Game/UI/HUD/Minimap/SC_Killer_CarLoc_Widget",
        "/Game/UI/HUD/Minimap/SC_PoliceRescue_killer_Widget",
        "/Game/UI/HUD/Minimap/PhoneJunctionBox_Widget", "/Game/UI/HUD/Minimap/PowerGridFuseBox_Widget",
        "/Game/UI/HUD/Minimap/PlayerArrow_Widget", "/Game/UI/HUD/Minimap/SC_Killer_Trap_Widget",
        // objective banners
        "/Game/UI/HUD/Objectives/ObjectivesWidget", "/Game/UI/HUD/Objectives/Objective_Car_Widget",
        "/Game/UI/HUD/Objectives/Objective_Police_Widget",
        // interaction icons
        "/Game/UI/Interact/ArmoireInteractionIcons", "/Game/UI/Interact/BarricadeInteractionIcons",
        "/Game/UI/Interact/BatteryRepairInteractionIcons", "/Game/UI/Interact/BearTrapInteractionIcons",
        "/Game/UI/Interact/BedCounselorInteractionIcons", "/Game/UI/Interact/BedKillerInteractionIcons",
        "/Game/UI/Interact/BoatDriverInteractionIcons", "/Game/UI/Interact/BoatSeatInteractionIcons", "/Game/UI/Interact/BoatStartInteractionIcons",
        "/Game/UI/Interact/CarDestroyInteractionIcons", "/Game/UI/Interact/CarDoorIntearctionIcons", "/Game/UI/Interact/CarDriverInteractionIcons",
        "/Game/UI/Interact/CarStartInteractionIcons", "/Game/UI/Interact/CBRadioInteractionIcons", "/Game/UI/Interact/DoorInteractionIcons",
        "/Game/UI/Interact/DrawerInteractionIcons", "/Game/UI/Interact/DrawerRightInteractionIcons", "/Game/UI/Interact/DriverDoorIntearctionIcons",
        "/Game/UI/Interact/EnvKills/ADKChairInteractionIcon", "/Game/UI/Interact/EnvKills/BirdBathInteractionIcon", "/Game/UI/Interact/EnvKills/BoomBoxInteractionIcon",
        "/Game/UI/Interact/EnvKills/CabinetTableInteractionIcon", "/Game/UI/Interact/EnvKills/CampfireInteractionIcon", "/Game/UI/Interact/EnvKills/DoorSlamInteractionIcon",
        "/Game/UI/Interact/EnvKills/FirePlaceInteractionIcon", "/Game/UI/Interact/EnvKills/GlassWindowThrowInteractionIcon", "/Game/UI/Interact/EnvKills/GrabThroughWallInteractionIcon",
        "/Game/UI/Interact/EnvKills/HeadSmashInteractionIcon", "/Game/UI/Interact/EnvKills/IronFenceInteractionIcon", "/Game/UI/Interact/EnvKills/KitchenKnifeInteractionIcon",
        "/Game/UI/Interact/EnvKills/ScrewdriverInteractionIcon", "/Game/UI/Interact/EnvKills/SPInteractionIcon", "/Game/UI/Interact/EnvKills/StabInteractionIcon",
        "/Game/UI/Interact/EnvKills/StoveTopInteractionIcon", "/Game/UI/Interact/EnvKills/ToiletInteractionIcon", "/Game/UI/Interact/EnvKills/TreeArmRipoffInteractionIcon",
        "/Game/UI/Interact/EnvKills/TreeBranchThrowInteractionIcon", "/Game/UI/Interact/EnvKills/TreeStumpInteractionIcon", "/Game/UI/Interact/EnvKills/UnderWaterInteractionIcon",
        "/Game/UI/Interact/EnvKills/VerticalBackBreakInteractionIcon", "/Game/UI/Interact/EnvKills/VoyeurInteractionIcon", "/Game/UI/Interact/EnvKills/WallFaceSmashInteractionIcon",
        "/Game/UI/Interact/EnvKills/WallHeadPunchInteractionIcon", "/Game/UI/Interact/EnvKills/WallHookInteractionIcon", "/Game/UI/Interact/EnvKills/WaterPumpInteractionIcon",
        "/Game/UI/Interact/GasCanRepairInteractionIcons", "/Game/UI/Interact/GeneratorRepairInteractionIcons", "/Game/UI/Interact/HidingSpotOccupied",
        "/Game/UI/Interact/ItemPickupInteractionIcon", "/Game/UI/Interact/JasonTrapInteractionIcons", "/Game/UI/Interact/KnifePickupInteractionIcon",
        "/Game/UI/Interact/LockedIcon", "/Game/UI/Interact/MapKioskIcon", "/Game/UI/Interact/MinigameActionMapWidget",
        "/Game/UI/Interact/OuthouseInteractionIcons", "/Game/UI/Interact/ParanoiaOutfitIcon", "/Game/UI/Interact/PhoneDisabledIcon",
        "/Game/UI/Interact/PhoneRepairInteractionIcons", "/Game/UI/Interact/PhoneUseInteractionIcons", "/Game/UI/Interact/PropellerRepairInteractionIcons",
        "/Game/UI/Interact/RadioInteractionIcons", "/Game/UI/Interact/SCAttackInteractionWidget", "/Game/UI/Interact/SCInteractionDoorWidget",
        "/Game/UI/Interact/SCInteractionWidget",
        "/Game/UI/Interact/TentInteractionIcons", "/Game/UI/Interact/WallInteractionIcons", "/Game/UI/Interact/WindowInteractionIcons",
    ];
    // The game's UI menu sounds.
    public static readonly string[] Sounds =
    [
        "/Game/UI/Menu/Sounds/CharacterSelectChange.CharacterSelectChange", "/Game/UI/Menu/Sounds/UITransitionAll.UITransitionAll",
        "/Game/UI/Menu/Sounds/MenuButtonFocusCue.MenuButtonFocusCue", "/Game/UI/Menu/Sounds/ui_Click01_stereo.ui_Click01_stereo",
        "/Game/UI/Menu/Sounds/MenuSliderStepCue.MenuSliderStepCue",
        // The level's ambient cues and the gameplay music and sound effects.
        "/Game/Sounds/Environment/Lake_AmbienceCue.Lake_AmbienceCue", "/Game/Sounds/Environment/Mood_Tone_Ambience.Mood_Tone_Ambience",
        "/Game/Sounds/Environment/SoundWaves/main_campground_ambience_loop.main_campground_ambience_loop",
        "/Game/Sounds/GamePlay/JasonShift/ShiftTunnelCue.ShiftTunnelCue", "/Game/Sounds/GamePlay/WindowBreak.WindowBreak",
        "/Game/Sounds/Swimming/JasonUnderwater_Cue.JasonUnderwater_Cue", "/Game/Sounds/GamePlay/VHS_SFXCue.VHS_SFXCue",
        "/Game/Sounds/GamePlay/PoliceCalled.PoliceCalled", "/Game/Music/JasonsMusic.JasonsMusic", "/Game/Sounds/GamePlay/PhoneBoxImpact.PhoneBoxImpact",
    ];
    /// <summary>
    /// Female animation folder prefix. RepairMoves and DoorMoves build paths from it, for example
    /// {Female}/Interaction/Doors/f_normal_stand_door_lock. The list below ends by spreading
    /// Montages, a static readonly field. This only works because Montages is declared, and so
    /// initialized, earlier; placed after this list, it would still be null there, the spread would
    /// throw and the type's initialization would fail. The eight swing and recoil montages are
    /// written in both lists, so they appear twice in CounselorAnims, and nothing removes the
    /// repeats.
    /// </summary>
    private const string Female = "/Game/Characters/Counselors/Base/Female/Animation";
    // Counselor animations, followed by the counselor-side kills, the hidespot montages and the shared montages.
    public static readonly string[] CounselorAnims =
    [
        // locomotion, combat, hits, death, grab and block
        "/Game/Characters/Counselors/Base/Female/Animation/F_normal_stand_idle_01", "/Game/Characters/Counselors/Base/Female/Animation/F_hurt_stand_idle_01", "/Game/Characters/Counselors/Base/Female/Animation/Locomotion/F_normal_stand_walk_forward",
        "/Game/Characters/Counselors/Base/Female/Animation/Locomotion/F_normal_stand_run_forward", "/Game/Characters/Counselors/Base/Female/Animation/Locomotion/F_normal_stand_sprint_forward",
        "/Game/Characters/Counselors/Base/Female/Animation/Locomotion/Swimming/f_normal_swim_idle", "/Game/Characters/Counselors/Base/Female/Animation/Locomotion/Swimming/f_normal_swim_slow",
        "/Game/Characters/Counselors/Base/Female/Animation/Locomotion/Swimming/f_normal_swim_fast", "/Game/Characters/Counselors/Base/Female/Animation/Locomotion/Swimming/f_normal_swim_sprint",
        "/Game/Characters/Counselors/Base/Female/Animation/Locomotion/F_normal_stand_walk_back", "/Game/Characters/Counselors/Base/Female/Animation/Locomotion/F_normal_stand_walk_left",
        "/Game/Characters/Counselors/Base/Female/Animation/Locomotion/F_normal_stand_walk_right", "/Game/Characters/Counselors/Base/Female/Animation/Locomotion/F_normal_stand_walk_forward_45_left",
        "/Game/Characters/Counselors/Base/Female/Animation/Locomotion/F_normal_stand_walk_forward_45_right", "/Game/Characters/Counselors/Base/Female/Animation/Locomotion/F_normal_stand_walk_back_45_left",
        "/Game/Characters/Counselors/Base/Female/Animation/Locomotion/F_normal_stand_walk_back_45_right", "/Game/Characters/Counselors/Base/Female/Animation/Locomotion/Crouch/f_normal_crouch_idle_01",
        "/Game/Characters/Counselors/Base/Female/Animation/Locomotion/Crouch/f_normal_crouch_walk_forward", "/Game/Characters/Counselors/Base/Female/Animation/Combat/f_combat_stand_idle_1h", "/Game/Characters/Counselors/Base/Female/Animation/Combat/Dodge/f_combat_stand_dodge_left_01",
        "/Game/Characters/Counselors/Base/Female/Animation/Combat/Dodge/f_combat_stand_dodge_right_01", "/Game/Characters/Counselors/Base/Female/Animation/Combat/Dodge/f_combat_stand_dodge_back_01", "/Game/Characters/Counselors/Base/Female/Animation/Locomotion/Stumbles/f_normal_stand_run_stumble_short_01",
        "/Game/Characters/Counselors/Base/Female/Animation/Locomotion/Stumbles/f_normal_stand_sprint_stumble_short_01", "/Game/Characters/Counselors/Base/Female/Animation/Interaction/Items/f_normal_stand_use_firstaid_self", "/Game/Characters/Counselors/Base/Female/Animation/Death-Hit-Stun/Hits/f_normal_stand_hitreaction_back_01",
        "/Game/Characters/Counselors/Base/Female/Animation/Death-Hit-Stun/Hits/f_normal_stand_hitreaction_left_01", "/Game/Characters/Counselors/Base/Female/Animation/Death-Hit-Stun/Hits/f_normal_stand_hitreaction_right_01", "/Game/Characters/Counselors/Base/Female/Animation/Death-Hit-Stun/Deaths/f_normal_stand_death_01",
        "/Game/Characters/Counselors/Base/Female/Animation/Grab/f_normal_grab_enter", "/Game/Characters/Counselors/Base/Female/Animation/Grab/f_normal_grab_idle", "/Game/Characters/Counselors/Base/Female/Animation/Grab/f_normal_grab_struggle",
        "/Game/Characters/Counselors/Base/Female/Animation/Combat/Block/AM_F_Combat_Stand_Block_Idle", "/Game/Characters/Counselors/Base/Female/Animation/Combat/Block/AM_F_Combat_Stand_Block_React",
        // bear-trap enter, cycle and exit
        "/Game/Characters/Counselors/Base/Female/Animation/Interaction/Traps/f_normal_stand_trap_walk_enter_lf", "/Game/Characters/Counselors/Base/Female/Animation/Interaction/Traps/f_normal_stand_trap_walk_enter_rf",
        "/Game/Characters/Counselors/Base/Female/Animation/Interaction/Traps/f_normal_stand_trap_run_enter_lf", "/Game/Characters/Counselors/Base/Female/Animation/Interaction/Traps/f_normal_stand_trap_run_enter_rf",
        "/Game/Characters/Counselors/Base/Female/Animation/Interaction/Traps/f_normal_stand_trap_cycle_lf", "/Game/Characters/Counselors/Base/Female/Animation/Interaction/Traps/f_normal_stand_trap_cycle_rf",
        "/Game/Characters/Counselors/Base/Female/Animation/Interaction/Traps/f_normal_stand_trap_exit_lf", "/Game/Characters/Counselors/Base/Female/Animation/Interaction/Traps/f_normal_stand_trap_exit_rf",
        // swing and recoil montages
        "/Game/Characters/Counselors/Base/Female/Animation/Combat/Swings/AM_F_combat_stand_1h_attack_light", "/Game/Characters/Counselors/Base/Female/Animation/Combat/Swings/AM_F_combat_stand_1h_attack_heavy", "/Game/Characters/Counselors/Base/Female/Animation/Combat/Swings/AM_F_combat_stand_2h_axe_attack_light",
        "/Game/Characters/Counselors/Base/Female/Animation/Combat/Swings/AM_F_combat_stand_2h_axe_attack_heavy", "/Game/Characters/Counselors/Base/Female/Animation/Combat/Swings/AM_F_combat_stand_1h_Light_Recoil", "/Game/Characters/Counselors/Base/Female/Animation/Combat/Swings/AM_F_combat_stand_1h_Heavy_Recoil",
        "/Game/Characters/Counselors/Base/Female/Animation/Combat/Swings/AM_F_combat_stand_2h_Light_Recoil", "/Game/Characters/Counselors/Base/Female/Animation/Combat/Swings/AM_F_combat_stand_2h_Heavy_Recoil",
        // item use montages
        "/Game/Characters/Counselors/Base/Shared/Interaction/Items/AM_normal_stand_use_firecracker", "/Game/Characters/Counselors/Base/Shared/Interaction/Items/AM_normal_stand_use_flare", "/Game/Characters/Counselors/Base/Shared/Interaction/Items/AM_normal_stand_use_radio",
        // the hunter's rifle fire and aiming animations
        "/Game/Characters/Counselors/Base/Male/Animation/Hunter/AM_combat_stand_rifle_fire_01", "/Game/Characters/Counselors/Base/Male/Animation/Hunter/hunter_Aiming_idle_To_AIm", "/Game/Characters/Counselors/Base/Male/Animation/Hunter/hunter_Aiming_To_Idle",
        "/Game/Characters/Counselors/Base/Male/Animation/Hunter/combat_stand_idle_hunter_01",
        "/Game/Characters/Counselors/Base/Male/Animation/Interaction/Items/m_normal_stand_flare_aim_idle",
        "/Game/Characters/Counselors/Base/Male/Animation/Hunter/AimOffset/Aim_B_C", "/Game/Characters/Counselors/Base/Male/Animation/Hunter/AimOffset/Aim_C_C",
        "/Game/Characters/Counselors/Base/Male/Animation/Hunter/AimOffset/Aim_U_L", "/Game/Characters/Counselors/Base/Male/Animation/Hunter/AimOffset/Aim_U_R",
        // weapon grips
        "/Game/Characters/Counselors/Base/Shared/Grip/2x4Grip", "/Game/Characters/Counselors/Base/Shared/Grip/BatGrip", "/Game/Characters/Counselors/Base/Shared/Grip/FlareGunGrip",
        "/Game/Characters/Counselors/Base/Shared/Grip/PropGrip", "/Game/Characters/Counselors/Base/Shared/Grip/UniversalGrip", "/Game/Characters/Counselors/Base/Shared/Grip/macheteGrip",
        "/Game/Characters/Counselors/Base/Shared/Grip/pokerGrip", "/Game/Characters/Counselors/Base/Shared/Grip/potGrip", "/Game/Characters/Counselors/Base/Shared/Grip/stickGrip",
        // carry additives
        "/Game/Characters/Counselors/Base/Shared/Additives/normal_stand_carry_heavy_01",
        "/Game/Characters/Counselors/Base/Shared/Additives/normal_stand_idle_carry_beartrap_add",
        "/Game/Characters/Counselors/Base/Male/Animation/Hunter/normal_stand_idle_hunter_01",
        // lean additives
        "/Game/Characters/Counselors/Base/Shared/Additives/Leans/normal_stand_run_lean_neutral", "/Game/Characters/Counselors/Base/Shared/Additives/Leans/normal_stand_run_lean_left", "/Game/Characters/Counselors/Base/Shared/Additives/Leans/normal_stand_run_lean_right",
        "/Game/Characters/Counselors/Base/Shared/Additives/Leans/normal_stand_sprint_lean_left", "/Game/Characters/Counselors/Base/Shared/Additives/Leans/normal_stand_sprint_lean_right",
        "/Game/Characters/Counselors/Base/Male/Animation/Locomotion/M_normal_stand_run_forward",
        // trap placement
        "/Game/Characters/Counselors/Base/Shared/Interaction/Trap/AM_normal_stand_trap_place",
        // doors
        "/Game/Characters/Counselors/Base/Female/Animation/Interaction/Doors/f_normal_stand_door_open_inside_forward", "/Game/Characters/Counselors/Base/Female/Animation/Interaction/Doors/f_normal_stand_door_open_outside_forward",
        "/Game/Characters/Counselors/Base/Female/Animation/Interaction/Doors/f_normal_stand_door_close_inside_forward", "/Game/Characters/Counselors/Base/Female/Animation/Interaction/Doors/f_normal_stand_door_close_outside_forward",
        "/Game/Characters/Counselors/Base/Female/Animation/Interaction/Doors/f_normal_stand_door_lock", "/Game/Characters/Counselors/Base/Female/Animation/Interaction/Doors/f_normal_stand_door_unlock",
        // locomotion starts and stops
        "/Game/Characters/Counselors/Base/Female/Animation/Locomotion/Start/Walk/f_normal_stand_walk_forward_start_lf", "/Game/Characters/Counselors/Base/Female/Animation/Locomotion/Start/Walk/f_normal_stand_walk_forward_start_rf", "/Game/Characters/Counselors/Base/Female/Animation/Locomotion/Start/Run/f_normal_stand_run_forward_start_lf",
        "/Game/Characters/Counselors/Base/Female/Animation/Locomotion/Start/Run/f_normal_stand_run_forward_start_rf", "/Game/Characters/Counselors/Base/Female/Animation/Locomotion/Start/Sprint/f_normal_stand_sprint_forward_start_lf", "/Game/Characters/Counselors/Base/Female/Animation/Locomotion/Start/Sprint/f_normal_stand_sprint_forward_start_rf",
        "/Game/Characters/Counselors/Base/Female/Animation/Locomotion/Stop/Walk/f_normal_stand_walk_forward_stop_lf", "/Game/Characters/Counselors/Base/Female/Animation/Locomotion/Stop/Walk/f_normal_stand_walk_forward_stop_rf", "/Game/Characters/Counselors/Base/Female/Animation/Locomotion/Stop/Run/f_normal_stand_run_forward_stop_lf",
        "/Game/Characters/Counselors/Base/Female/Animation/Locomotion/Stop/Run/f_normal_stand_run_forward_stop_rf", "/Game/Characters/Counselors/Base/Female/Animation/Locomotion/Stop/Sprint/f_normal_stand_sprint_forward_stop_lf", "/Game/Characters/Counselors/Base/Female/Animation/Locomotion/Stop/Sprint/f_normal_stand_sprint_forward_stop_rf",
        // car driving, entering and exiting
        "/Game/Characters/Counselors/Base/Female/Animation/Car/f_normal_sit_car_drive_forward", "/Game/Characters/Counselors/Base/Female/Animation/Car/f_normal_sit_car_drive_forward_turnleft", "/Game/Characters/Counselors/Base/Female/Animation/Car/f_normal_sit_car_drive_forward_turnright",
        "/Game/Characters/Counselors/Base/Female/Animation/Car/f_normal_sit_car_ride_idle", "/Game/Characters/Counselors/Base/Female/Animation/Car/f_normal_stand_car_enter_left", "/Game/Characters/Counselors/Base/Female/Animation/Car/f_normal_sit_car_exit_left", "/Game/Characters/Counselors/Base/Female/Animation/Car/f_normal_stand_car_enter_right",
        "/Game/Characters/Counselors/Base/Female/Animation/Car/f_normal_sit_car_exit_right",
        // barricades
        "/Game/Characters/Counselors/Base/Shared/Interaction/Barricade/AM_normal_stand_barricade_pulldown", "/Game/Characters/Counselors/Base/Shared/Interaction/Barricade/AM_normal_stand_barricade_pushup",
        // drawers, item drops, the car grab and the death sequences
        "/Game/Characters/Counselors/Base/Shared/Interaction/Search/Drawer/AM_normal_stand_drawer_open_mid", "/Game/Characters/Counselors/Base/Shared/Interaction/Search/Drawer/AM_normal_stand_drawer_open_low", "/Game/Characters/Counselors/Base/Shared/Interaction/Items/AM_normal_stand_drop_item_right",
        "/Game/Characters/Counselors/Base/Shared/Interaction/Items/AM_normal_stand_drop_item_left", CarGrab[0], "/Game/Characters/Counselors/Base/Shared/Cinematic/AM_m_cinematic_death_sequence_axe",
        "/Game/Characters/Counselors/Base/Shared/Cinematic/AM_m_cinematic_death_sequence_machete",
        // CB radio, phone box repair, phone use, gas can and battery repair, doors and windows
        "/Game/Characters/Counselors/Base/Shared/Interaction/CBRadio/AM_normal_stand_use_CB_radio", "/Game/Characters/Counselors/Base/Female/Animation/Interaction/Repair/Misc/f_normal_stand_repair_phonebox_enter", "/Game/Characters/Counselors/Base/Female/Animation/Interaction/Repair/Misc/f_normal_stand_repair_phonebox_cycle",
        "/Game/Characters/Counselors/Base/Female/Animation/Interaction/Repair/Misc/f_normal_stand_repair_phonebox_exit", "/Game/Characters/Counselors/Base/Female/Animation/Interaction/Repair/Misc/f_normal_stand_repair_phonebox_fail", "/Game/Characters/Counselors/Base/Female/Animation/Interaction/Electronics/f_normal_stand_use_phone_start",
        "/Game/Characters/Counselors/Base/Female/Animation/Interaction/Electronics/f_normal_stand_use_phone_cycle", "/Game/Characters/Counselors/Base/Female/Animation/Interaction/Electronics/f_normal_stand_use_phone_stop", "/Game/Characters/Counselors/Base/Female/Animation/Interaction/Electronics/f_normal_stand_use_phone_cancel",
        "/Game/Characters/Counselors/Base/Female/Animation/Interaction/Electronics/f_normal_stand_use_phone_fail", "/Game/Characters/Counselors/Base/Female/Animation/Interaction/Repair/Car/f_normal_stand_car_repair_gascan_start",
        "/Game/Characters/Counselors/Base/Female/Animation/Interaction/Repair/Car/f_normal_stand_car_repair_gascan_cycle", "/Game/Characters/Counselors/Base/Female/Animation/Interaction/Repair/Car/f_normal_stand_car_repair_gascan_stop", "/Game/Characters/Counselors/Base/Female/Animation/Interaction/Repair/Car/f_normal_stand_car_repair_gascan_cancel",
        "/Game/Characters/Counselors/Base/Female/Animation/Car/f_normal_stand_car_repair_battery_start", "/Game/Characters/Counselors/Base/Female/Animation/Car/f_normal_stand_car_repair_battery_cycle", "/Game/Characters/Counselors/Base/Female/Animation/Car/f_normal_stand_car_repair_battery_stop", "/Game/Characters/Counselors/Base/Female/Animation/Car/f_normal_stand_car_repair_battery_cancel", "/Game/Characters/Counselors/Base/Shared/Interaction/Doors/AM_OpenDoorInside", "/Game/Characters/Counselors/Base/Shared/Interaction/Doors/AM_OpenDoorOutside", "/Game/Characters/Counselors/Base/Shared/Interaction/Doors/AM_CloseDoorInsideForward",
        "/Game/Characters/Counselors/Base/Shared/Interaction/Doors/AM_CloseDoorOutsideForward", "/Game/Characters/Counselors/Base/Female/Animation/Interaction/Windows/f_normal_stand_window_up", "/Game/Characters/Counselors/Base/Female/Animation/Interaction/Windows/f_normal_stand_window_down",
        "/Game/Characters/Counselors/Base/Female/Animation/Interaction/Windows/f_normal_stand_window_climb_01", "/Game/Characters/Counselors/Base/Female/Animation/Interaction/Windows/f_normal_stand_window_dive",
        $"{Shared}/Interaction/Window/AM_normal_stand_window_up", $"{Shared}/Interaction/Window/AM_normal_stand_window_down",
        $"{Shared}/Interaction/Window/AM_normal_stand_window_climb", $"{Shared}/Interaction/Window/AM_normal_stand_window_jump",
        // grab breaks
        $"{Shared}/Grab/AM_Grab_Break", $"{Shared}/Grab/AM_normal_grab_pocketknife_break",
        .. CounselorKills, .. CounselorHiding, .. Montages,
    ];
    /// <summary>
    /// Counselor hidespot folder. Every CounselorHiding path under Hidespots begins with this
    /// prefix, but those entries spell it out in full instead of interpolating it. Changing it here
    /// does not move them.
    /// </summary>
    private const string Hide = "/Game/Characters/Counselors/Base/Female/Animation/Interaction/Hidespots";
    /// <summary>
    /// Killer hidespot folder. The first four JasonHiding entries, the closet and bed searches and
    /// kills, begin with it. The sleeping-bag kill sits under Animation/Cinematic instead.
    /// </summary>
    private const string JasonHide = "/Game/Characters/Killers/Jason/Base/Animation/Interaction/Hidespot";
    /// <summary>
    /// Root of the killer's base animations. KillerAnims and JasonKills build their paths from it.
    /// For example, the stem pickaxe_throathack becomes
    /// {JasonAnim}/Cinematic/AM_cinematic_pickaxe_throathack.
    /// </summary>
    private const string JasonAnim = "/Game/Characters/Killers/Jason/Base/Animation";
    /// <summary>
    /// Stun, death and hit-reaction folder, written as its own literal that equals the JasonAnim
    /// prefix plus /Deaths_HitReacts_Stuns. KillerAnims uses it for the stuns, the normal death
    /// sequence and the two hit reactions. Because it is not built from JasonAnim, changing
    /// JasonAnim does not update it.
    /// </summary>
    private const string JasonStun = "/Game/Characters/Killers/Jason/Base/Animation/Deaths_HitReacts_Stuns";
    /// <summary>
    /// Package path of the J2 killer, placed first in Jasons. It is a different path from the J2
    /// sack-head entry in Assets, which lives under Mesh/Skeletal.
    /// </summary>
    public const string Killer = "/Game/Characters/Killers/Jason/J2/Jason_SackHead";
    /// <summary>
    /// Four sound-mix package paths for shift, stalk, underwater and the teleport cue heard by
    /// counselors. Unlike the Sounds entries, they have no .ObjectName suffix, so the two lists use
    /// different path forms.
    /// </summary>
    public static readonly string[] SoundMixes =
    [
        "/Game/Sounds/SoundMixes/JasonShiftSoundMix", "/Game/Sounds/SoundMixes/JasonStalkSoundMix",
        "/Game/Sounds/SoundMixes/JasonUnderwaterSoundMix", "/Game/Sounds/SoundMixes/TeleportCounselorHearsSoundMix",
    ];
    // Context-kill blueprints carrying the kill cameras, and the killer's death spline cameras.
    public static readonly string[] KillCameras =
    [
        "/Game/Blueprints/ContextKills/Pickaxe_ThroatHack_GrabKill", "/Game/Blueprints/ContextKills/Pickaxe_Canopener_GrabKill", "/Game/Blueprints/ContextKills/PickAxe_CurbStomp_GrabKill",
        "/Game/Blueprints/ContextKills/PickAxe_SweepTheLeg_GrabKill", "/Game/Blueprints/ContextKills/PickAxe_TopPopper_GrabKill", "/Game/Blueprints/ContextKills/Choke_GrabKill",
        "/Game/Blueprints/ContextKills/Axe_CrotchChop_GrabKill", "/Game/Blueprints/ContextKills/PigSplitter_TheJarvis_GrabKill", "/Game/Blueprints/ContextKills/Shears_LastBreath_GrabKill",
        "/Game/Blueprints/ContextKills/Spear_KnockDown_GrabKill", "/Game/Blueprints/ContextKills/Machete_Eviscerate_GrabKill", "/Game/Blueprints/ContextKills/Fireaxe_Doubletap_GrabKill",
        "/Game/Blueprints/ContextKills/Birdbath_PlacedKill", "/Game/Blueprints/ContextKills/HeadSmash_PlacedKill", "/Game/Blueprints/ContextKills/IronFence_PlacedKill",
        "/Game/Blueprints/ContextKills/TreeArmRipoff_PlacedKill", "/Game/Blueprints/ContextKills/Vertical_BackBreak_PlacedKil", "/Game/Blueprints/ContextKills/Wall_FaceSmash_PlacedKill",
        "/Game/Blueprints/ContextKills/WaterPump_PlacedKill", "/Game/Blueprints/ContextKills/AdirondackChair_PlacedKill", "/Game/Blueprints/ContextKills/LightPostArmRipoff_PlacedKill",
        "/Game/Blueprints/ContextKills/Stick_Campfire_PlacedKill", "/Game/Blueprints/ContextKills/TreeStumpSlam_PlacedKill", "/Game/Blueprints/ContextKills/Fireplace_PlacedKill",
        "/Game/Blueprints/ContextKills/Table_Placedkill", "/Game/Blueprints/ContextKills/TreeBranch_PlacedKill", "/Game/Blueprints/ContextKills/WallHeadPunch_PlacedKill",
        "/Game/Blueprints/ContextKills/Underwater_GrabKill",
        "/Game/Blueprints/ContextKills/JasonDeath#AxeSpline#Axe_SCSplineCamera", "/Game/Blueprints/ContextKills/JasonDeath#Machete_Spline#Machete_SCSplineCamera",
    ];
    // Placed-kill props: each skeletal mesh with its kill animation.
    public static readonly (string, string)[] PlacedKillProps =
    [
        ("/Game/Props/SkeletalMeshes/General/birdbath_rig", "/Game/Props/SkeletalMeshes/General/Animation/cinematic_hand_birdbath"),
        ("/Game/Props/SkeletalMeshes/Interaction/A_Interactive_WaterPump_01", "/Game/Props/SkeletalMeshes/Interaction/Animation/A_Interactive_WaterPump_01_Kill"),
        ("/Game/Props/SkeletalMeshes/General/adirondack_chair", "/Game/Props/SkeletalMeshes/General/Animation/cinematic_f_adirondackchair_kill_01"),
    ];
    /// <summary>
    /// Tent skeletal mesh. TentAnims below holds the animations played on it when a counselor
    /// hides.
    /// </summary>
    public const string TentMesh = "/Game/Props/SkeletalMeshes/Camp/A_Camp_Tent_Yellow_01_LOD0";
    /// <summary>
    /// The tent prop's enter, exit and idle, in that order. The counselor's side of the same hide
    /// is in CounselorHiding as tent enter, loop and exit, a separate set of paths under the Female
    /// folder.
    /// </summary>
    public static readonly string[] TentAnims =
    [
        "/Game/Props/SkeletalMeshes/Camp/Animation/normal_stand_hidespot_tent_enter", "/Game/Props/SkeletalMeshes/Camp/Animation/normal_stand_hidespot_tent_exit",
        "/Game/Props/SkeletalMeshes/Camp/Animation/cinematic_hidespot_tent_idle",
    ];
    /// <summary>
    /// Car skeletal mesh, also listed in Assets through this const. It lives under
    /// /Game/Animations/Props/..., while CarAnims below lives under /Game/Props/SkeletalMeshes/...,
    /// so the two share no prefix beyond /Game.
    /// </summary>
    public const string CarMesh = "/Game/Animations/Props/Manmade/Vehicles/A_Vehicle_Chevette_LOD0";
    /// <summary>
    /// Hood animations for the car prop: an open idle and a close. The counselor's gas can and
    /// battery repair poses are in CounselorAnims.
    /// </summary>
    public static readonly string[] CarAnims =
    [
        "/Game/Props/SkeletalMeshes/Vehicles/Cars/Chevette/normal_stand_car_repair_hood_idle_open", "/Game/Props/SkeletalMeshes/Vehicles/Cars/Chevette/normal_stand_car_repair_hood_close",
    ];
    /// <summary>
    /// Bear-trap skeletal mesh, paired with the five TrapAnims below.
    /// </summary>
    public const string TrapMesh = "/Game/Props/SkeletalMeshes/Traps/A_Trap_Bear_01";
    /// <summary>
    /// Bear-trap prop states: open, enter, exit, idle and closed idle. The counselor's own trap
    /// enter, cycle and exit poses, one set per foot, are in CounselorAnims.
    /// </summary>
    public static readonly string[] TrapAnims =
    [
        "/Game/Props/SkeletalMeshes/Traps/Animation/A_Trap_Bear_01_Open_M", "/Game/Props/SkeletalMeshes/Traps/Animation/A_Trap_Bear_01_Enter_01_Anim",
        "/Game/Props/SkeletalMeshes/Traps/Animation/A_Trap_Bear_01_Exit_01_Anim", "/Game/Props/SkeletalMeshes/Traps/Animation/A_Trap_Bear_01_Idle_01_Anim",
        "/Game/Props/SkeletalMeshes/Traps/Animation/A_Trap_Bear_01_Close_Idle_01",
    ];
    /// <summary>
    /// Fifteen bare counselor names rather than package paths. Of these, only Athlete has a full
    /// path in this class, through the Counselor constant, and no list here builds paths from these
    /// names.
    /// </summary>
    public static readonly string[] Counselors =
        ["Athlete", "Biker", "Bookworm", "Catty", "Flirt", "Head", "Hero", "Hunter", "Jock", "Nerd", "Prep", "Rocker", "Shelly", "Stoner", "Tough"];
    /// <summary>
    /// Seven killer package paths, J2 through J8, with Killer as the first entry. Killer is a
    /// const, so its later declaration does not matter. The mask pickup classes in Classes cover
    /// the same seven variants, J2 to J8.
    /// </summary>
    public static readonly string[] Jasons =
    [
        Killer, "/Game/Characters/Killers/Jason/J3/Jason_BigNeck", "/Game/Characters/Killers/Jason/J4/Jason_J4", "/Game/Characters/Killers/Jason/J5/Jason_J5",
        "/Game/Characters/Killers/Jason/J6/Jason_Utility", "/Game/Characters/Killers/Jason/J7/Jason_Zombie", "/Game/Characters/Killers/Jason/J8/Jason_Manhattan",
    ];
    // Killer animations, followed by the killer-side kills and hidespot montages.
    public static readonly string[] KillerAnims =
    [
        // locomotion and combat
        $"{JasonAnim}/normal_stand_idle_01", $"{JasonAnim}/Locomotion/normal_stand_walk_forward", $"{JasonAnim}/Locomotion/normal_stand_walk_forward_fast",
        $"{JasonAnim}/Locomotion/normal_stand_run_forward_02", $"{JasonAnim}/Combat/Axe/combat_stand_idle_2h", $"{JasonAnim}/Combat/Axe/AM_combat_stand_2h_attack_light",
        $"{JasonAnim}/Combat/Axe/AM_combat_stand_2h_attack_light_impact", $"{JasonAnim}/Combat/Axe/AM_combat_stand_2h_attack_heavy",
        // grab
        $"{JasonAnim}/Grab/normal_grab_startup", $"{JasonAnim}/Grab/normal_grab_enter_1", $"{JasonAnim}/Grab/normal_grab_idle",
        $"{JasonAnim}/Grab/normal_grab_miss", $"{JasonAnim}/Grab/normal_grab_fail", $"{JasonAnim}/Grab/normal_grab_Success_2",
        $"{JasonAnim}/Grab/AM_Jason_normal_grab_break",
        // block
        $"{JasonAnim}/Combat/Block/AM_Jason_Combat_Block", $"{JasonAnim}/Combat/Block/AM_combat_stand_1h_block_reaction_01", $"{JasonAnim}/Combat/Block/AM_combat_stand_1h_block_reaction_02",
        // stuns, death and hit reactions
        $"{JasonStun}/Stun/AM_combat_Falling_stun", $"{JasonStun}/Stun/AM_combat_stand_stun_left_01", $"{JasonStun}/AM_normal_death_sequence",
        $"{JasonAnim}/Cinematic/AM_cinematic_death_sequence_axe", $"{JasonAnim}/Cinematic/AM_cinematic_death_sequence_machete",
        $"{JasonAnim}/Interaction/AM_combat_stand_2h_axe_sweater_Stun_Montage", $"{JasonAnim}/Interaction/AM_combat_stand_1h_sweater_Stun_Montage",
        $"{JasonStun}/Stun/AM_combat_stand_stun_right_01", $"{JasonStun}/Stun/AM_combat_stand_stun_back_01", $"{JasonStun}/Stun/AM_combat_stand_stunned_firecracker",
        $"{JasonStun}/Stun/AM_normal_stand_pocketKnife_Stun", $"{JasonStun}/Stun/AM_combat_police_stun",
        $"{JasonStun}/HitReaction/AM_combat_stand_hit_reaction_front", $"{JasonStun}/HitReaction/AM_combat_stand_hit_reaction_back",
        // interactions
        $"{JasonAnim}/Interaction/Beartrap/AM_Jason_BearTrap_LF", $"{JasonAnim}/Interaction/AM_normal_stand_knife_throw", $"{JasonAnim}/Interaction/AM_normal_stand_trap_set",
        $"{JasonAnim}/Interaction/Doors/AM_normal_stand_door_open_inside", $"{JasonAnim}/Interaction/Doors/AM_normal_stand_door_open_outside", $"{JasonAnim}/Interaction/Doors/AM_normal_stand_door_break_axe",
        $"{JasonAnim}/Interaction/AM_Break_Electronic_Box_Machete", $"{JasonAnim}/Interaction/AM_Break_Phone_Box_Machete", $"{JasonAnim}/Interaction/AM_Break_Radio_Axe",
        $"{JasonAnim}/Interaction/AM_normal_stand_throwingknife_grab",
        // car and abilities
        CarGrab[1], $"{JasonAnim}/Car/AM_normal_stand_car_stop_slam", $"{JasonAnim}/Abilities/AM_Jason_uber_stand_wall_smash_02",
        .. JasonKills, .. JasonHiding,
    ];

    /// <summary>
    /// An expression-bodied property, so each access builds a new array, and callers may change the
    /// result without affecting later reads. Because nothing is stored, members such as CounselorAnims
    /// and KeepRoot can spread it regardless of declaration order.
    /// </summary>
    public static string[] CounselorHiding => [
        // counselor hidespot montages: closet/outhouse/bed/tent enter, idle, and exit poses
        "/Game/Characters/Counselors/Base/Female/Animation/Interaction/Hidespots/f_normal_stand_hidespot_closet_enter", "/Game/Characters/Counselors/Base/Female/Animation/Interaction/Hidespots/f_normal_stand_hidespot_closet_idle", "/Game/Characters/Counselors/Base/Female/Animation/Interaction/Hidespots/f_normal_stand_hidespot_closet_exit",
        "/Game/Characters/Counselors/Base/Female/Animation/Interaction/Hidespots/f_normal_stand_hidespot_outhouse_enter", "/Game/Characters/Counselors/Base/Female/Animation/Interaction/Hidespots/f_normal_stand_hidespot_bed_left_enter", "/Game/Characters/Counselors/Base/Female/Animation/Interaction/Hidespots/f_normal_stand_hidespot_bed_left_exit",
        "/Game/Characters/Counselors/Base/Female/Animation/Interaction/Hidespots/f_normal_stand_hidespot_bed_right_enter", "/Game/Characters/Counselors/Base/Female/Animation/Interaction/Hidespots/f_normal_stand_hidespot_bed_right_exit", "/Game/Characters/Counselors/Base/Female/Animation/Interaction/Hidespots/f_normal_stand_hidespot_bed_idle",
        "/Game/Characters/Counselors/Base/Female/Animation/Interaction/Hidespots/f_normal_stand_hidespot_tent_enter", "/Game/Characters/Counselors/Base/Female/Animation/Interaction/Hidespots/f_normal_stand_hidespot_tent_loop", "/Game/Characters/Counselors/Base/Female/Animation/Interaction/Hidespots/f_normal_stand_hidespot_tent_exit",
        // counselor hidespot kills: closet, bed and sleeping bag
        "/Game/Characters/Counselors/Base/Shared/Cinematic/AM_cinematic_hidespot_closet_kill_Axe", "/Game/Characters/Counselors/Base/Shared/Cinematic/AM_cinematic_hidespot_bed_kill_Axe", "/Game/Characters/Counselors/Base/Shared/Cinematic/AM_cinematic_hidespot_hand_Sleepingbag_kill",
    ];
    /// <summary>
    /// Five killer hidespot montages, read by KillerAnims and KeepRoot. The three kills pair with
    /// the counselor's hidespot kills in CounselorHiding: closet axe, bed axe and sleeping bag. The
    /// two axe searches have no counselor counterpart.
    /// </summary>
    public static string[] JasonHiding => [
        // killer hidespot montages: closet/bed axe searches, axe kills, and sleeping-bag kill
        "/Game/Characters/Killers/Jason/Base/Animation/Interaction/Hidespot/AM_cinematic_hidespot_axe_closet_search", "/Game/Characters/Killers/Jason/Base/Animation/Interaction/Hidespot/AM_cinematic_hidespot_axe_bed_search", "/Game/Characters/Killers/Jason/Base/Animation/Interaction/Hidespot/AM_cinematic_hidespot_axe_closet_kill",
        "/Game/Characters/Killers/Jason/Base/Animation/Interaction/Hidespot/AM_cinematic_hidespot_axe_bed_kill", "/Game/Characters/Killers/Jason/Base/Animation/Cinematic/AM_cinematic_hidespot_hand_sleepingbag_kill",
    ];

    /// <summary>
    /// Five pickaxe kill stems, shared unchanged by both sides. CounselorKills and JasonKills each
    /// add an AM_cinematic_ prefix under their own Cinematic folder. For example, pickaxe_curbstomp
    /// becomes {Shared}/Cinematic/AM_cinematic_pickaxe_curbstomp for the counselor and
    /// {JasonAnim}/Cinematic/AM_cinematic_pickaxe_curbstomp for the killer. The order matches the
    /// pickaxe grab kills in Classes and KillCameras.
    /// </summary>
    static string[] PickaxeKills => ["pickaxe_throathack", "pickaxe_head_canopener", "pickaxe_curbstomp", "pickaxe_sweeptheleg", "pickaxe_toppopper"];

    // Weapon-kill stems on the counselor side and on the killer side.
    static string[] WeaponKillsHers => ["axe_crotchchop", "pigsplitter_TheJarvis", "shears_lastbreath", "spear_head_knockdownstab", "machete_eviscerate_stomach", "fireaxe_doubletap"];

    /// <summary>
    /// Killer-side weapon stems. They match WeaponKillsHers entry for entry except the fourth,
    /// m_spear_head_knockdownstab, so the two spear paths differ by more than their folder. Both
    /// lists follow the weapon grab-kill order in Classes: axe, pig splitter, shears, spear,
    /// machete, fire axe.
    /// </summary>
    static string[] WeaponKillsHis => ["axe_crotchchop", "pigsplitter_TheJarvis", "shears_lastbreath", "m_spear_head_knockdownstab", "machete_eviscerate_stomach", "fireaxe_doubletap"];

    /// <summary>
    /// Counselor half of the paired kills, 27 paths in all. The 5 pickaxe and 6 weapon stems each
    /// get AM_cinematic_ added; the 15 placed-kill names already start with AM_, so they get only
    /// the folder; the choke comes last. For example, axe_crotchchop becomes
    /// {Shared}/Cinematic/AM_cinematic_axe_crotchchop, and AM_cinematic_fireplace becomes
    /// {Shared}/Cinematic/AM_cinematic_fireplace. As a property, it is computed when the
    /// CounselorAnims initializer reads it, whatever the declaration order.
    /// </summary>
    static string[] CounselorKills => [.. PickaxeKills.Concat(WeaponKillsHers).Select(k => $"{Shared}/Cinematic/AM_cinematic_{k}"),
        .. PlacedKillsHers.Select(m => $"{Shared}/Cinematic/{m}"), $"{Shared}/Cinematic/AM_cinematic_hand_choke"];

    /// <summary>
    /// Fifteen counselor placed-kill montage names, which are full file names rather than stems.
    /// Their order is not the order of PlacedKillsHis: the second entry here is the chair kill,
    /// while the second there is the gravestone head smash. A position in one list does not name
    /// the same kill in the other.
    /// </summary>
    static string[] PlacedKillsHers => ["AM_Counselor_cinematic_swim_grabkill_01", "AM_cinematic_adirondackchair_kill", "AM_cinematic_fireplace", "AM_cinematic_gravestone_headsmash",
        "AM_cinematic_hand_birdbath", "AM_cinematic_hand_ironfence", "AM_cinematic_hand_table", "AM_cinematic_hand_tree_arm_ripoff", "AM_cinematic_hand_treestump_faceslam",
        "AM_cinematic_hand_waterpump", "AM_cinematic_stick_campfire", "AM_cinematic_surface_vertical_backbreak", "AM_cinematic_treebranch_chesthole_01", "AM_cinematic_wall_facesmash", "AM_cinematic_wall_headpunch_01"];

    /// <summary>
    /// Fifteen killer placed-kill names. Ten match the counselor names exactly, among them
    /// fireplace, birdbath, iron fence, table and campfire. The swim grab kill, gravestone head
    /// smash, back break, chair and wall face smash are spelled differently. JasonKills places them
    /// all under {JasonAnim}/Cinematic.
    /// </summary>
    static string[] PlacedKillsHis => ["AM_Jason_cinematic_swim_grabkill_01", "AM_Jason_cinematic_gravestone_headsmash_01", "AM_Jason_cinematic_surface_vertical_backbreak", "AM_cinematic_f_adirondackchair_kill_01", "AM_cinematic_fireplace",
        "AM_cinematic_hand_birdbath", "AM_cinematic_hand_ironfence", "AM_cinematic_hand_table", "AM_cinematic_hand_tree_arm_ripoff", "AM_cinematic_hand_treestump_faceslam",
        "AM_cinematic_hand_waterpump", "AM_cinematic_m_wall_facesmash_01", "AM_cinematic_stick_campfire", "AM_cinematic_treebranch_chesthole_01", "AM_cinematic_wall_headpunch_01"];

    /// <summary>
    /// Killer half of the paired kills, built the same way as CounselorKills but from
    /// WeaponKillsHis and PlacedKillsHis under {JasonAnim}/Cinematic. AM_Jason_cinematic_hand_choke
    /// comes last, giving 27 paths in all. KillerAnims spreads this list directly, and KeepRoot
    /// reaches it through PairedKills.
    /// </summary>
    static string[] JasonKills => [.. PickaxeKills.Concat(WeaponKillsHis).Select(k => $"{JasonAnim}/Cinematic/AM_cinematic_{k}"),
        .. PlacedKillsHis.Select(m => $"{JasonAnim}/Cinematic/{m}"), $"{JasonAnim}/Cinematic/AM_Jason_cinematic_hand_choke"];

    /// <summary>
    /// All 54 kill montages: the 27 counselor paths followed by the 27 killer paths. Entry i and
    /// entry i + 27 name the same kill for the eleven weapon kills (0 to 10) and the choke (26).
    /// For the placed kills (11 to 25) they do not reliably match, because the two source lists
    /// differ in order.
    /// </summary>
    public static string[] PairedKills => [.. CounselorKills, .. JasonKills];

    // Car enter/exit on both sides.
    static string[] CarSeat => ["/Game/Characters/Counselors/Base/Female/Animation/Car/f_normal_stand_car_enter_left", "/Game/Characters/Counselors/Base/Female/Animation/Car/f_normal_sit_car_exit_left",
        "/Game/Characters/Counselors/Base/Female/Animation/Car/f_normal_stand_car_enter_right", "/Game/Characters/Counselors/Base/Female/Animation/Car/f_normal_sit_car_exit_right"];

    /// <summary>
    /// The two car-grab montages, with the counselor's at index 0 and the killer's at index 1.
    /// CounselorAnims reads [0] and KillerAnims reads [1], and each read builds a fresh two-element
    /// array before indexing it. Swapping the order would put each side's grab into the other
    /// side's list.
    /// </summary>
    static string[] CarGrab => ["/Game/Characters/Counselors/Base/Shared/Car/AM_normal_stand_car_grab_left", "/Game/Characters/Killers/Jason/Base/Animation/Car/AM_normal_stand_car_grab_left"];

    // Window climb, dive and jump.
    static string[] WindowMoves => ["/Game/Characters/Counselors/Base/Female/Animation/Interaction/Windows/f_normal_stand_window_climb_01", "/Game/Characters/Counselors/Base/Female/Animation/Interaction/Windows/f_normal_stand_window_dive", "/Game/Characters/Counselors/Base/Shared/Interaction/Window/AM_normal_stand_window_jump"];

    /// <summary>
    /// Every entry here also appears in CounselorAnims or KillerAnims. The paired kills and hiding
    /// montages come from both lists, each half from its side; car seat moves, door, window and
    /// repair moves come from the counselor list, and the two car grabs are split one per side.
    /// Repair and door paths are built from Female, so the match holds only while the built strings
    /// equal the literals there. The union is rebuilt on every access and no repeats are removed.
    /// </summary>
    public static string[] KeepRoot => [.. PairedKills, .. CounselorHiding, .. JasonHiding, .. CarSeat, .. CarGrab, .. WindowMoves, .. DoorMoves, .. RepairMoves];

    /// <summary>
    /// Nine counselor phone and repair paths built from Female. For example, "enter" becomes
    /// {Female}/Interaction/Repair/Misc/f_normal_stand_repair_phonebox_enter, the same string
    /// CounselorAnims writes out in full. From the car repairs, only the gascan cancel is included;
    /// none of the battery moves are.
    /// </summary>
    static string[] RepairMoves
    {
        // This runs on every read: a new list is filled and copied out, so no two callers ever get
        // the same array.
        get
        {
            // The list is local to this call. Its fill order sets the result order: three
            // phone-box repair moves, then five phone-use moves, then the gascan cancel.
            var names = new List<string>();
            // phone box repair: enter, cycle, exit
            names.AddRange(new[] { "enter", "cycle", "exit" }.Select(m => $"{Female}/Interaction/Repair/Misc/f_normal_stand_repair_phonebox_{m}"));
            // phone use: start, cycle, stop, cancel, fail
            names.AddRange(new[] { "start", "cycle", "stop", "cancel", "fail" }.Select(m => $"{Female}/Interaction/Electronics/f_normal_stand_use_phone_{m}"));
            // The one car-repair entry, added directly rather than built from a suffix array like
            // the phone moves.
            names.Add($"{Female}/Interaction/Repair/Car/f_normal_stand_car_repair_gascan_cancel");
            // Copies the nine paths into a new array. The list itself is not kept.
            return names.ToArray();
        }
    }

    /// <summary>
    /// Six counselor door montages: open and close from inside and outside, then lock and unlock.
    /// For example, "lock" becomes {Female}/Interaction/Doors/f_normal_stand_door_lock. These are
    /// the Female door paths in CounselorAnims, not the Shared AM_OpenDoor and AM_CloseDoor
    /// montages listed near them.
    /// </summary>
    static string[] DoorMoves => new[] { "open_inside_forward", "open_outside_forward", "close_inside_forward", "close_outside_forward", "lock", "unlock" }
        .Select(m => $"{Female}/Interaction/Doors/f_normal_stand_door_{m}").ToArray();
}
