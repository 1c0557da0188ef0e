using System;
using System.Collections.Generic;

/// <summary>
/// The effect pool's part of the world state: one EffectData per pooled effect entity, in the
/// entities' order. Effects are never packed for peers; they are only saved and loaded for
/// rollback.
/// </summary>
[Serializable]
public class EffectHandlerData
{
	public List<EffectData> effectsData;

	public EffectHandlerData()
	{
		effectsData = new List<EffectData>(EffectHandler.EFFECTS_INIT_AMOUNT);
	}

	/// <summary>
	/// Entries are loaded in place, so entities keep pointing at their data; entries are added or
	/// dropped until the count matches load's, and EffectHandler.LoadedState then pairs the
	/// entities again. The saving flag is not used here.
	/// </summary>
	public void Load(EffectHandlerData load, bool saving)
	{
		for (int i = 0; i < load.effectsData.Count; i++)
		{
			if (i >= effectsData.Count)
			{
				effectsData.Add(new EffectData());
			}
			effectsData[i].Load(load.effectsData[i]);
		}
		if (effectsData.Count > load.effectsData.Count)
		{
			effectsData.RemoveRange(load.effectsData.Count, effectsData.Count - load.effectsData.Count);
		}
	}
}
