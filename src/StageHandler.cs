#define BUNDLE

using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.SceneManagement;

public class StageHandler : MonoBehaviour {

    public static Stage gameStageLoaded; // last stage loaded in a game;
                                         // only required for saving and reloading
    public static Stage curStage; // currently loaded stage, can differ from just loaded ones

    public static List<Stage> stagesAll;
    public static List<Stage> stages3d;
    public static List<Stage> stages2d;

    //initialization after program start and before first stage loaded
    public static void Init() {
        stagesAll = new List<Stage>();
        stages3d = new List<Stage>();
        stages2d = new List<Stage>();
        //iterate through all enum values of type stage
        foreach (var stage_ in System.Enum.GetValues(typeof(Stage))) {
            Stage stage = (Stage)stage_;
            switch (stage) {
                case Stage.OUTSKIRTS:
                case Stage.SEWERS:
                case Stage.JUNKTOWN:
                case Stage.CONSTRUCTION:
                case Stage.FACTORY:
                case Stage.SUBWAY:
                case Stage.STADIUM:
                case Stage.STREETS:
                case Stage.POOL:
                case Stage.ROOM21:
                    stagesAll.Add(stage);
                    stages3d.Add(stage);
                    break;
					
                // gimmick stage isn't selectable
                case Stage.BALLROOM:
                    break;

                case Stage.OUTSKIRTS_2D:
                case Stage.POOL_2D:
                case Stage.SEWERS_2D:
                case Stage.ROOM21_2D:
                case Stage.STREETS_2D:
                case Stage.SUBWAY_2D:
                case Stage.FACTORY_2D:
                    stagesAll.Add(stage);
                    stages2d.Add(stage);
                    break;
					
                // not stages
                case Stage.NONE:
                case Stage.START:
                case Stage.TITLE:
                    break;
					
                default:
                    Debug.LogWarning("Don't know stage "+stage);
                    break;

            }
        }

    }

    //array of all asset bundle paths, load all this bundles at start up
    public static string[] GetSceneFiles(bool inclBundled) {
        List<string> listNames = new List<string>();

        listNames.Add("Scenes/start");
        listNames.Add("Scenes/title");

        if (inclBundled) {
            listNames.Add("AssetBundles/Stages/Outskirts/stageOUTSKIRTS");
            listNames.Add("AssetBundles/Stages/Sewers/stageSEWERS");
            listNames.Add("AssetBundles/Stages/Pool/stagePOOL");
            listNames.Add("AssetBundles/Stages/Junktown/stageJUNKTOWN");
            listNames.Add("AssetBundles/Stages/Stadium/stageSTADIUM");
            listNames.Add("AssetBundles/Stages/Construction/stageCONSTRUCTION");
            listNames.Add("AssetBundles/Stages/Factory/stageFACTORY");
            listNames.Add("AssetBundles/Stages/Subway/stageSUBWAY");
            listNames.Add("AssetBundles/Stages/Streets/stageSTREETS");
            listNames.Add("AssetBundles/Stages/Room21/stageROOM21");

            listNames.Add("AssetBundles/Stages/2D/Factory/stageFACTORY_2D");
            listNames.Add("AssetBundles/Stages/2D/Mental/stageROOM21_2D");
            listNames.Add("AssetBundles/Stages/2D/Outskirts/stageOUTSKIRTS_2D");
            listNames.Add("AssetBundles/Stages/2D/Pool/stagePOOL_2D");
            listNames.Add("AssetBundles/Stages/2D/Sewers/stageSEWERS_2D");
            listNames.Add("AssetBundles/Stages/2D/Streets/stageSTREETS_2D");
            listNames.Add("AssetBundles/Stages/2D/Train/stageSUBWAY_2D");

            listNames.Add("AssetBundles/Stages/Empty/stageEMPTY");
            listNames.Add("AssetBundles/Stages/Ballroom/stageBALLROOM");
        }
        return listNames.ToArray();
    }

    public static IEnumerator CLoadStage(Stage stage, bool addNewCamera = false, bool autoStart = false) {
		curStage = stage;
#if BUNDLE
		if (stagesAll.Contains(stage)) {
            //trigger bundle download automatically
            yield return BundleHandler.CLoadBundle((Bundle)stage);
        }
#endif
        yield return SceneManager.LoadSceneAsync(GetSceneName(stage));
        
        if (addNewCamera) {
            GameObject bgCamObject = new GameObject("BGCam");
            Camera bgCam = bgCamObject.AddComponent<Camera>();
            bgCam.tag = "MainCamera";
            GameCamera.InitCamera(bgCamObject, CamType.MAIN | CamType.UI);
            bgCam.cullingMask = 2080; //UI, Player (mostly for editor use mode)
            bgCam.clearFlags = CameraClearFlags.Depth;
            GameObject subCamObject = new GameObject("SubCam");
            subCamObject.transform.parent = bgCamObject.transform;
            subCamObject.transform.localPosition = Vector3.zero;
            subCamObject.transform.localScale = Vector3.zero;
            subCamObject.transform.localRotation = Quaternion.identity;
            Camera subCam = subCamObject.AddComponent<Camera>();
            subCam.rect = bgCam.rect;
			GameCamera.InitCamera(subCamObject, CamType.GAMEPLAY | CamType.BG);
            subCam.cullingMask = 123649; //EnvObjects, NewLevel, Default, Player // ignore Stats
            subCam.depth = -0.1f;
        }

        if (autoStart) {
            BG.StartUp();
        }
    }

    //loads and keeps the current stage in place
    public static IEnumerator CLoadStageAdditive(Stage stage) {
        yield return SceneManager.LoadSceneAsync(GetSceneName(stage), LoadSceneMode.Additive);
    }

    public static IEnumerator CQuickInit() {
        return CLoadStage(Stage.TITLE, true, false);
    }

    //internal: generate scene name from stage enum value
    static string GetSceneName(Stage stage) {
        if (stagesAll.Contains(stage)) {
            return "stage" + stage.ToString();
        } else {
            return stage.ToString();
        }
    }

    public static bool IsCurrentlyLoaded(Stage stage) {
        return SceneManager.GetActiveScene().name == GetSceneName(stage);
    }
    
    public static void UnloadBundles() {
        foreach (Stage stage in StageHandler.stagesAll) {
            if (stage == curStage) {
                continue;
            }
            BundleHandler.UnloadBundle((Bundle)stage);
        }
    }

    public static Stage GetRandomStage(bool only_unlocked = false) {

        List<Stage> stages = StageHandler.stages3d;

        if (only_unlocked) {
            if (GameSettings.isOnline) {
                stages = Progress.GetUnlockedStages(stages);
            } else {
                stages = Progress.GetUnlockedStages(stages);
            }
        }

        Stage randomPick = stages[UnityEngine.Random.Range(0, stages.Count)];
        return randomPick;
    }
	
	public static Stage Get3dIf2d(Stage stage) {
        switch (stage) {
			case Stage.OUTSKIRTS_2D: return Stage.OUTSKIRTS;
			case Stage.POOL_2D: return Stage.POOL;
			case Stage.SEWERS_2D: return Stage.SEWERS;
			case Stage.ROOM21_2D: return Stage.ROOM21;
			case Stage.STREETS_2D: return Stage.STREETS;
			case Stage.SUBWAY_2D: return Stage.SUBWAY;
			case Stage.FACTORY_2D: return Stage.FACTORY;
			default: return stage;
        }
    }


    /// <summary>
    /// The posterize colours of a stage's comic panels: each source colour is mapped to its
    /// destination with its weight. Every stage uses the neutral mapping, which keeps each colour.
    /// </summary>
    public static void SetPosterizeFx(Stage stage,
            ref Color colorSrc0, ref Color colorSrc1, ref Color colorSrc2,
            ref float weight0, ref float weight1, ref float weight2,
            ref Color colorDest0, ref Color colorDest1, ref Color colorDest2) {
        colorDest0 = colorSrc0 = Color.black;
        colorDest1 = colorSrc1 = Color.gray;
        colorDest2 = colorSrc2 = Color.white;
        weight0 = weight1 = weight2 = 1f;
    }
}
