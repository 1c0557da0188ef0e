using System;
using UnityEngine;

public class Chain : MonoBehaviour
{
	public float gravityStrength = -1f;

	public Transform chainEnd;

	public float pullInSpeed = 80f;

	public float extendSpeed = 65f;

	public float chainLinkLength = 0.125f;

	public int maxChainLinks = 150;

	public GameObject chainLink;

	public Transform chainParentObject;

	private GameObject[] links;

	private float _chainArch;

	/// <summary>
	/// Array size is fixed at maxChainLinks here, so changing maxChainLinks afterwards has no
	/// effect on the link count.
	/// </summary>
	private void Start()
	{
		this.links = new GameObject[this.maxChainLinks];
		if (this.chainParentObject == null)
		{
			this.chainParentObject = new GameObject().transform;
		}
		if (this.chainLink == null)
		{
			this.chainLink = BundleHandler.LoadFromBundle<GameObject>(BundleType.MODELS, "chain", false);
			// Assumes the chain prefab has at least two MeshRenderers: index 0 is the link mesh,
			// index 1 is its outline.
			MeshRenderer[] componentsInChildren = this.chainLink.GetComponentsInChildren<MeshRenderer>();
			componentsInChildren[0].gameObject.layer = 8;
			componentsInChildren[1].gameObject.layer = 13;
			componentsInChildren[0].material = BundleHandler.LoadFromBundle<Material>(BundleType.MODELS, "ChainLinkMat", false);
			componentsInChildren[1].material = Resources.Load<Material>("Materials/Characters/outlineMat");
		}
		// Stays disabled until ActivateChain gives it an end point.
		base.enabled = false;
	}

	private void Update()
	{
		if (this.chainEnd == null)
		{
			return;
		}
		// Drawn length grows with the arch so a sagging chain gets more links. Example: arch -6
		// gives (6*0.15)^2*0.3 = 0.243, so 1.243 times the straight distance.
		float drawnLength = Vector3.Distance(this.chainEnd.position, base.transform.position) * (1f + Mathf.Pow(Mathf.Abs(this._chainArch) * 0.15f, 2f) * 0.3f);
		// Under half a link there is nothing to draw, and this also keeps the divide by drawnLength below
		// away from zero.
		if (drawnLength < this.chainLinkLength / 2.0f)
		{
			return;
		}
		// Every slot is instantiated on first use, so all maxChainLinks links exist after the
		// first drawn frame. Only those within the drawn length are shown.
		for (int i = 0; i < this.links.Length; i++)
		{
			if (this.links[i] == null)
			{
				this.links[i] = UnityEngine.Object.Instantiate<GameObject>(this.chainLink);
				this.links[i].transform.SetParent(this.chainParentObject);
			}
			this.links[i].SetActive((float)i * this.chainLinkLength <= drawnLength);
			// Fraction along the chain from chainEnd (0) to this transform (1), measured at the
			// link's centre.
			float fraction = (this.chainLinkLength / 2f + ((float)i * this.chainLinkLength)) / drawnLength;
			this.links[i].transform.position = Vector3.Lerp(this.chainEnd.position, base.transform.position, fraction);
			// Parabola that is zero at both ends and -0.25*arch at the middle. Arch is never above
			// zero, so with arch -6 the middle drops by 1.5 * drawnLength/10.
			float sag = Mathf.Pow(fraction - 0.5f, 2f) * this._chainArch - 0.25f * this._chainArch;
			sag *= drawnLength / 10f;
			this.links[i].transform.position -= new Vector3(0f, sag, 0f);
			// Keeps links above the floor at y 0.05 so they never sink through it.
			if (this.links[i].transform.position.y < 0.05f)
			{
				Vector3 position = this.links[i].transform.position;
				position.y = 0.05f;
				this.links[i].transform.position = position;
			}
			if (i == 0)
			{
				this.links[i].transform.LookAt(this.chainEnd.position);
			}
			else
			{
				this.links[i].transform.LookAt(this.links[i - 1].transform);
			}
			// Every other link turns 90 degrees about x, so neighbouring links sit crossed like a
			// real chain.
			this.links[i].transform.Rotate(new Vector3(i % 2 != 0 ? 0f : 90f, 90f, 90f));
		}
	}

	public void ActivateChain(BallEntity pBall)
	{
		this.chainEnd = pBall.transform.Find("cuffVisual/root/attachPoint");
		this._chainArch = 0f;
		this.chainParentObject.gameObject.SetActive(true);
		base.enabled = true;
	}

	public void DeactivateChain()
	{
		this.chainParentObject.gameObject.SetActive(false);
		base.enabled = false;
	}

	public void Retract()
	{
		// Arch is kept at zero or below. Taking the less negative of one step and the arch itself
		// moves it toward 0 without overshooting. Example: arch -1 with a step of -1.33 ends at
		// exactly 0.
		this._chainArch -= Mathf.Max(-this.pullInSpeed * Time.deltaTime, this._chainArch);
	}

	public void Extend()
	{
		// Sag deepens over time but is capped at -6.
		this._chainArch = Mathf.Max(this._chainArch - this.extendSpeed * Time.deltaTime, -6f);
	}
}
