/*
 * Describes where a model and its materials are loaded from: the bundle, the model asset name and
 * material names, plus scale, offset and instruction values carried along for callers. The private
 * constructor starts with bundle NONE, and each static factory sets the bundle afterwards through
 * an object initializer. The load methods then read from that bundle through BundleHandler.
 */
using System;
using System.Collections;
using UnityEngine;

public struct ModelValues
{
    private ModelValues(string _assetModel, string[] _assetMaterials, float _scale = 1f, int _offset = 0, string _instruction = "")
    {
        this.bundle = BundleType.NONE;
        this.offset = _offset;
        this.scale = _scale;
        this.assetModel = _assetModel;
        this.assetMaterials = _assetMaterials;
        this.instruction = _instruction;
    }

    public static ModelValues MainCharacterModel(string _assetModel, string[] _assetMaterials, float _scale = 1f, int _offset = 0, string _instruction = "")
    {
        return new ModelValues(_assetModel, _assetMaterials, _scale, _offset, _instruction)
        {
            bundle = BundleType.MODELS
        };
    }

    /// <summary>
    /// Selects the bundle by casting the character to Bundle, so each character's assets come from
    /// its own bundle.
    /// </summary>
    public static ModelValues GameCharacterModel(Character _character, string _assetModel, string[] _assetMaterials, float _scale = 1f, int _offset = 0, string _instruction = "")
    {
        return new ModelValues(_assetModel, _assetMaterials, _scale, _offset, _instruction)
        {
            bundle = (Bundle)_character
        };
    }

    public static ModelValues GameModel(string _assetModel, string[] _assetMaterials, float _scale = 1f, int _offset = 0, string _instruction = "")
    {
        return new ModelValues(_assetModel, _assetMaterials, _scale, _offset, _instruction)
        {
            bundle = BundleType.GAME
        };
    }

    public static ModelValues StoryModel(string _assetModel, string[] _assetMaterials, float _scale = 1f, int _offset = 0, string _instruction = "")
    {
        return new ModelValues(_assetModel, _assetMaterials, _scale, _offset, _instruction)
        {
            bundle = BundleType.STORY
        };
    }

    public static bool CanFindGameModel(string _assetModel)
    {
        return BundleHandler.IsInBundle((Bundle)BundleType.GAME, _assetModel);
    }

    public static ModelValues MenuModel(string _assetModel, string[] _assetMaterials, float _scale = 1f, int _offset = 0, string _instruction = "")
    {
        return new ModelValues(_assetModel, _assetMaterials, _scale, _offset, _instruction)
        {
            bundle = BundleType.MENU
        };
    }

    public GameObject LoadModel()
    {
        GameObject model = BundleHandler.LoadFromBundle<GameObject>(bundle, this.assetModel, false);
        return model;
    }

    /// <summary>
    /// Loads a separate asset named after the model plus "Head", for example "kidHead", from the
    /// same bundle.
    /// </summary>
    public GameObject LoadModelHUDHead()
    {
        GameObject model = BundleHandler.LoadFromBundle<GameObject>(bundle, this.assetModel + "Head", false);
        return model;
    }

    /// <summary>
    /// Returns the enumerator without running it; nothing loads until the caller runs it as a
    /// coroutine, and funcResult is passed on to BundleHandler.
    /// </summary>
    public IEnumerator CLoadModel(Action<GameObject> funcResult)
    {
        return BundleHandler.CLoadFromBundle<GameObject>(bundle, this.assetModel, funcResult, false);
    }

    public string GetModelName()
    {
        return this.assetModel;
    }

    public bool HasMaterials()
    {
        return this.assetMaterials.Length > 0;
    }

    public string[] GetMaterials()
    {
        return this.assetMaterials;
    }

    /// <summary>
    /// An index past the end falls back to material 0, and an empty list returns null. For effects,
    /// every "Mat" in the name is replaced, so "kidMat_Alt00" becomes "kidEffectMat_Alt00"; a name
    /// without that pattern returns null. If a character bundle lacks the material, the MODELS
    /// bundle is tried next. Both loads have warnings turned off, so an error is logged only when
    /// both fail.
    /// </summary>
    public Material LoadMaterial(int m, bool isEffect)
    {
        if (m >= this.assetMaterials.Length)
        {
            if (this.assetMaterials.Length == 0)
            {
                return null;
            }
            m = 0;
        }
		string name = assetMaterials[m];
        if (isEffect)
        {
            if (name.EndsWith("Mat") || name.Contains("Mat_"))
            {
                name = name.Replace("Mat", "EffectMat");
            }
            else
            {
                Debug.Log("Can't get effect material name from '" + name + "'");
                return null;
            }
        }
		Material material = BundleHandler.LoadFromBundle<Material>(bundle, name, true);
		if (material == null && bundle.bundleType == BundleType.CHARACTER)
		{
			material = BundleHandler.LoadFromBundle<Material>(BundleType.MODELS, name, true);
		}
		if (material == null)
		{
            Debug.LogError("Couldn't find asset '" + name + "' in bundle " + bundle + " nor in Models");
		}
		return material;
    }

    public override string ToString()
    {
        return string.Concat(new object[]
        {
			"MV[",
            bundle,
			"; ",
            assetModel,
            "; ",
            string.Join(", ", assetMaterials),
            "]"
        });
    }
    private string assetModel;

    private string[] assetMaterials;

	private Bundle bundle;

    public int offset;

    public float scale;

    public string instruction;
}
