/*
 * Copies the chosen road texture onto every material in the list, and the chosen glass colour and
 * texture onto glassMat, at start and on each UpdateMaterialTexture call.
 */
using UnityEngine;
using System.Collections.Generic;

public class SkinMatController : MonoBehaviour {

	public List<Material> materials;
	public Material glassMat;

	void Start () {

		UpdateMaterialTexture ();
	}

	public void UpdateMaterialTexture() {
		foreach (Material item in materials) {
			
			item.SetTexture ("_MainTex", ChallengeManager.GetCurrentRoad ().mainTexture);
		}

		glassMat.color = ChallengeManager.GetCurrentGlass ().color;
		glassMat.SetTexture ("_MainTex", ChallengeManager.GetCurrentGlass ().mainTexture);
	}

}
