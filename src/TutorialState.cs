/// <summary>
/// Tutorial progress, saved by name ("tuto"). Steps are in the order the tutorial runs, because the code
/// compares them with < and > (Tutorial, TutorialLock, UIManager, OpponentCollection); Done is last.
/// </summary>
public enum TutorialState
{
    Undefined,
    None,
    Step1_Intro,
    Training_First,
    Step01_EditSquad,
    Step02_CampaignHero,
    Step2_Conquest,
    Step03_Worldmap,
    Step04_ActiveCapture,
    Step3_GoBackMain,
    Step4_NotifyCampaign,
    Step6_ExampleEvolutionAppear1_Done,
    Step06_WatchingReplay,
    Step07_BackToCamp,
    Step7_ClickOnNewCamp,
    Step08_DefendFirstBattle,
    Step08_TrainingHero,
    Step09_UpgradePeasants,
    Step10_CampaignTroop,
    Step10_OpenCampList_1,
    Step11_CreateCamp_1,
    Step11_SetupArcher,
    Step12_PlayerName,
    Done
}
