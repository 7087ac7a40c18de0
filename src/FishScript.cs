/*
 * Drives the look of a segmented fish character, built from child objects for three faces, hair,
 * body, tail and two fins, each part drawn by an SVG renderer. Awake finds the parts once. SetSkin
 * picks a colour set and stores it as the defaults. Dive and Burn swap in effect artwork and a
 * flat tint. Normalize restores the normal artwork, the stored defaults and the sorting layers.
 * Activate starts looping fin and tail sway tweens and enables animations, and Deactivate stops
 * them. AnimateEating plays a short face-swap coroutine, and only while animations are enabled.
 */
using UnityEngine;
using System.Collections;
using SVGImporter;

public class FishScript : MonoBehaviour {
	[Header("Fish type")]
	public FishSkin skin;
	
	[Header("Fish part SVG")]
	public SVGImporter.SVGAsset svgFishNormal;
	public SVGImporter.SVGAsset svgFishFinNormal;
	public SVGImporter.SVGAsset svgFishTailNormal;
	public SVGImporter.SVGAsset svgFishEffect;
	public SVGImporter.SVGAsset svgFishFinEffect;
	public SVGImporter.SVGAsset svgFishTailEffect;

	/// <summary>
	/// Holds the three face objects. Index 0 is the resting face, and only the eating coroutine
	/// shows faces 1 and 2.
	/// </summary>
	private GameObject[] faces = null;
	
	private Transform hair = null;
	private SVGRenderer hairSVGRenderer = null;
	/// <summary>
	/// Each default colour is written only by SetSkin and read back by Normalize, so Normalize
	/// restores whatever skin was last set.
	/// </summary>
	private Color hairDefaultColor;
	
	private Transform body = null;
	private SVGRenderer bodySVGRenderer = null;
	private Color bodyDefaultColor;
	
	private Transform tail = null;
	private SVGRenderer tailSVGRenderer = null;
	private Color tailDefaultColor;
	
	private Transform finLeft = null;
	private SVGRenderer finLeftSVGRenderer = null;
	
	private Transform finRight = null;
	private SVGRenderer finRightSVGRenderer = null;
	
	/// <summary>
	/// One colour is shared by both fins, because every skin gives the left and right fin the same
	/// value.
	/// </summary>
	private Color finDefaultColor;
	
	/// <summary>
	/// Set while the EatAnimation coroutine is running. It blocks a second start, and Deactivate,
	/// Dive and Burn use it to know they must stop the coroutine.
	/// </summary>
	bool animatingEating = false;
	
	[Header("Colors")]
	Color colorSubmerged = new Color32(26, 191, 238, 255);
	Color colorBurned = new Color32(34, 28, 28, 255);
	
	[Header("Sorting layers")]
	int sortinglayerBackground;
	int sortinglayerCharacterFront;
	int sortinglayerCharacterMiddle;
	int sortinglayerCharacterBack;
	
	
	/// <summary>
	/// Gates AnimateEating. Activate and EnableAnimations set it, and Deactivate and
	/// DisableAnimations clear it.
	/// </summary>
	bool animationsEnabled;
	
	void Awake()
	{
		// Sorting layer names are turned into IDs once here, so the state methods can assign the
		// cached integers.
		sortinglayerBackground = SortingLayer.NameToID("Background");
		sortinglayerCharacterFront = SortingLayer.NameToID("Character Front");
		sortinglayerCharacterMiddle = SortingLayer.NameToID("Character Middle");
		sortinglayerCharacterBack = SortingLayer.NameToID("Character Back");
		
		// Face lookups are not null-checked. Each of Face1, Face2 and Face3 must exist as a direct
		// child, or reading gameObject on a null Find result throws.
		faces = new GameObject[3];
		faces[0] = transform.Find("Face1").gameObject;
		faces[1] = transform.Find("Face2").gameObject;
		faces[2] = transform.Find("Face3").gameObject;
		
		// Hair is optional, and every later hair access is guarded by a null check.
		hair = transform.Find("Hair");
		
		if(hair != null)
		{
			hairSVGRenderer = hair.GetComponent<SVGImporter.SVGRenderer>();
		}
		
		// Body, tail and fins are null-checked only here. SetSkin, Dive, Burn, Normalize and
		// Deactivate all use their renderers or transforms directly.
		body = transform.Find("Body");
		
		if(body != null)
		{
			bodySVGRenderer = body.GetComponent<SVGImporter.SVGRenderer>();
		}
		
		tail = transform.Find("Tail");
		
		if(tail != null)
		{
			tailSVGRenderer = tail.GetComponent<SVGImporter.SVGRenderer>();
		}
		
		finLeft = transform.Find("FinLeft");
		
		if(finLeft != null)
		{
			finLeftSVGRenderer = finLeft.GetComponent<SVGImporter.SVGRenderer>();
		}
		
		finRight = transform.Find("FinRight");
		
		if(finRight != null)
		{
			finRightSVGRenderer = finRight.GetComponent<SVGImporter.SVGRenderer>();
		}
	}

	/// <summary>
	/// Each case sets a part's renderer colour and its stored default in one chained assignment, so
	/// the skin shows at once and Normalize can restore it later.
	/// </summary>
	public void SetSkin(FishSkin _skin)
	{
		skin = _skin;		
		
		switch(_skin)
		{
			// Although it is written first, default only runs for values that match none of the
			// listed cases, and it gives all parts plain white.
			default:
				if(hair != null) hairDefaultColor = hairSVGRenderer.color = new Color32(255, 255, 255, 255);
				bodyDefaultColor = bodySVGRenderer.color = new Color32(255, 255, 255, 255);
				finDefaultColor = finLeftSVGRenderer.color = finRightSVGRenderer.color = new Color32(255, 255, 255, 255);
				tailDefaultColor = tailSVGRenderer.color = new Color32(255, 255, 255, 255);
				break;
			case (FishSkin.Piranha_Orange):
				if(hair != null) hairDefaultColor = hairSVGRenderer.color = new Color32(113, 35, 19, 255);
				bodyDefaultColor = bodySVGRenderer.color = new Color32(239, 82, 35, 255);
				finDefaultColor = finLeftSVGRenderer.color = finRightSVGRenderer.color = new Color32(113, 35, 19, 255);
				tailDefaultColor = tailSVGRenderer.color = new Color32(113, 35, 19, 255);
				break;
			case (FishSkin.Piranha_Green):
				if(hair != null) hairDefaultColor = hairSVGRenderer.color = new Color32(23, 56, 0, 255);
				bodyDefaultColor = bodySVGRenderer.color = new Color32(68, 170, 0, 255);
				finDefaultColor = finLeftSVGRenderer.color = finRightSVGRenderer.color = new Color32(23, 56, 0, 255);
				tailDefaultColor = tailSVGRenderer.color = new Color32(23, 56, 0, 255);
				break;
			case (FishSkin.Piranha_Black):
				if(hair != null) hairDefaultColor = hairSVGRenderer.color = new Color32(162, 162, 162, 255);
				bodyDefaultColor = bodySVGRenderer.color = new Color32(0, 0, 0, 255);
				finDefaultColor = finLeftSVGRenderer.color = finRightSVGRenderer.color = new Color32(162, 162, 162, 255);
				tailDefaultColor = tailSVGRenderer.color = new Color32(162, 162, 162, 255);
				break;
			case (FishSkin.Piranha_Purple):
				if(hair != null) hairDefaultColor = hairSVGRenderer.color = new Color32(37, 7, 82, 255);
				bodyDefaultColor = bodySVGRenderer.color = new Color32(121, 41, 239, 255);
				finDefaultColor = finLeftSVGRenderer.color = finRightSVGRenderer.color = new Color32(37, 7, 82, 255);
				tailDefaultColor = tailSVGRenderer.color = new Color32(37, 7, 82, 255);
				break;
			case (FishSkin.Piranha_Blue):
				if(hair != null) hairDefaultColor = hairSVGRenderer.color = new Color32(40, 55, 118, 255);
				bodyDefaultColor = bodySVGRenderer.color = new Color32(86, 120, 255, 255);
				finDefaultColor = finLeftSVGRenderer.color = finRightSVGRenderer.color = new Color32(40, 55, 118, 255);
				tailDefaultColor = tailSVGRenderer.color = new Color32(40, 55, 118, 255);
				break;
			case (FishSkin.Shark_Blue):
				if(hair != null) hairDefaultColor = hairSVGRenderer.color = new Color32(0, 34, 85, 255);
				bodyDefaultColor = bodySVGRenderer.color = new Color32(95, 141, 211, 255);
				finDefaultColor = finLeftSVGRenderer.color = finRightSVGRenderer.color = new Color32(0, 34, 85, 255);
				tailDefaultColor = tailSVGRenderer.color = new Color32(0, 34, 85, 255);
				break;
			case (FishSkin.Shark_Pink):
				if(hair != null) hairDefaultColor = hairSVGRenderer.color = new Color32(51, 51, 51, 255);
				bodyDefaultColor = bodySVGRenderer.color = new Color32(255, 85, 153, 255);
				finDefaultColor = finLeftSVGRenderer.color = finRightSVGRenderer.color = new Color32(51, 51, 51, 255);
				tailDefaultColor = tailSVGRenderer.color = new Color32(51, 51, 51, 255);
				break;
			case (FishSkin.Shark_Yellow):
				if(hair != null) hairDefaultColor = hairSVGRenderer.color = new Color32(92, 126, 50, 255);
				bodyDefaultColor = bodySVGRenderer.color = new Color32(229, 213, 0, 255);
				finDefaultColor = finLeftSVGRenderer.color = finRightSVGRenderer.color = new Color32(92, 126, 50, 255);
				tailDefaultColor = tailSVGRenderer.color = new Color32(92, 126, 50, 255);
				break;
			case (FishSkin.Piranha_Nemo):
				if(hair != null) hairDefaultColor = hairSVGRenderer.color = new Color32(0, 0, 0, 255);
				bodyDefaultColor = bodySVGRenderer.color = new Color32(255, 255, 255, 255);
				finDefaultColor = finLeftSVGRenderer.color = finRightSVGRenderer.color = new Color32(255, 255, 255, 255);
				tailDefaultColor = tailSVGRenderer.color = new Color32(255, 255, 255, 255);
				break;
			case (FishSkin.Piranha_Bumblebee):
				if(hair != null) hairDefaultColor = hairSVGRenderer.color = new Color32(167, 130, 0, 255);
				bodyDefaultColor = bodySVGRenderer.color = new Color32(255, 255, 255, 255);
				finDefaultColor = finLeftSVGRenderer.color = finRightSVGRenderer.color = new Color32(191, 154, 25, 255);
				tailDefaultColor = tailSVGRenderer.color = new Color32(191, 154, 25, 255);
				break;
			case (FishSkin.Piranha_Reddit):
				if(hair != null) hairDefaultColor = hairSVGRenderer.color = new Color32(255, 255, 255, 255);
				bodyDefaultColor = bodySVGRenderer.color = new Color32(255, 255, 255, 255);
				finDefaultColor = finLeftSVGRenderer.color = finRightSVGRenderer.color = new Color32(227, 227, 227, 255);
				tailDefaultColor = tailSVGRenderer.color = new Color32(227, 227, 227, 255);
				break;
			// This case and the Piranha_Pool case do not touch hair, so hairDefaultColor keeps
			// whatever value it held before. That is the value Normalize will reapply.
			case (FishSkin.Piranha_Youtuber_Bodil40):				
				bodyDefaultColor = bodySVGRenderer.color = new Color32(255, 255, 255, 255);
				finDefaultColor = finLeftSVGRenderer.color = finRightSVGRenderer.color = new Color32(20, 19, 20, 255);
				tailDefaultColor = tailSVGRenderer.color = new Color32(20, 19, 20, 255);
				break;
			case (FishSkin.Shark_Grey):
				if(hair != null) hairDefaultColor = hairSVGRenderer.color = new Color32(135, 135, 135, 255);
				bodyDefaultColor = bodySVGRenderer.color = new Color32(193, 193, 193, 255);
				finDefaultColor = finLeftSVGRenderer.color = finRightSVGRenderer.color = new Color32(135, 135, 135, 255);
				tailDefaultColor = tailSVGRenderer.color = new Color32(135, 135, 135, 255);
				break;
			case (FishSkin.Piranha_Magenta_Green):
				if(hair != null) hairDefaultColor = hairSVGRenderer.color = new Color32(163, 238, 49, 255);
				bodyDefaultColor = bodySVGRenderer.color = new Color32(216, 0, 203, 255);
				finDefaultColor = finLeftSVGRenderer.color = finRightSVGRenderer.color = new Color32(163, 238, 49, 255);
				tailDefaultColor = tailSVGRenderer.color = new Color32(163, 238, 49, 255);
				break;
			case (FishSkin.Piranha_Pool):				
				bodyDefaultColor = bodySVGRenderer.color = new Color32(255, 255, 255, 255);
				finDefaultColor = finLeftSVGRenderer.color = finRightSVGRenderer.color = new Color32(22, 22, 22, 255);
				tailDefaultColor = tailSVGRenderer.color = new Color32(22, 22, 22, 255);
				break;
			case (FishSkin.Piranha_Baby_Pink):
				if(hair != null) hairDefaultColor = hairSVGRenderer.color = new Color32(251, 203, 203, 255);
				bodyDefaultColor = bodySVGRenderer.color = new Color32(255, 119, 119, 255);
				finDefaultColor = finLeftSVGRenderer.color = finRightSVGRenderer.color = new Color32(251, 203, 203, 255);
				tailDefaultColor = tailSVGRenderer.color = new Color32(251, 203, 203, 255);
				break;
			case (FishSkin.Piranha_Baby_Yellow):
				if(hair != null) hairDefaultColor = hairSVGRenderer.color = new Color32(163, 71, 193, 255);
				bodyDefaultColor = bodySVGRenderer.color = new Color32(238, 213, 0, 255);
				finDefaultColor = finLeftSVGRenderer.color = finRightSVGRenderer.color = new Color32(163, 71, 193, 255);
				tailDefaultColor = tailSVGRenderer.color = new Color32(163, 71, 193, 255);
				break;
		}
	}
	
	/// <summary>
	/// Resets to the resting face, then starts endless sway tweens on the fins and tail.
	/// </summary>
	public void Activate()
	{
		faces[0].SetActive(true);
		faces[1].SetActive(false);
		faces[2].SetActive(false);
		
		// Each part is first offset by minus fromAngle. It is then ping-ponged to plus fromAngle
		// around its original angle. For example, a fin at z 10 is set to 8 and then tweened to 8
		// + 4 = 12 over 0.375 s, back and forth forever, since a loop count of -1 means unlimited.
		float fromAngle = 2f;
		
		if(finLeft != null)
		{
			finLeft.transform.localEulerAngles = new Vector3(finLeft.transform.localEulerAngles.x, finLeft.transform.localEulerAngles.y, finLeft.transform.localEulerAngles.z - fromAngle);
			LeanTween.rotateLocal(finLeft.gameObject, new Vector3(finLeft.transform.localEulerAngles.x, finLeft.transform.localEulerAngles.y, finLeft.transform.localEulerAngles.z + (fromAngle * 2)), 0.375f).setLoopPingPong(-1);
		}
		
		if(finRight != null)
		{
			finRight.transform.localEulerAngles = new Vector3(finRight.transform.localEulerAngles.x, finRight.transform.localEulerAngles.y, finRight.transform.localEulerAngles.z - fromAngle);
			LeanTween.rotateLocal(finRight.gameObject, new Vector3(finRight.transform.localEulerAngles.x, finRight.transform.localEulerAngles.y, finRight.transform.localEulerAngles.z + (fromAngle * 2)), 0.375f).setLoopPingPong(-1);
		}
		
		if(tail != null)
		{
			// The tail sways wider and slower than the fins: it moves from z - 3 to z + 3 over
			// 0.875 s per direction.
			fromAngle = 3f;
			tail.transform.localEulerAngles = new Vector3(tail.transform.localEulerAngles.x, tail.transform.localEulerAngles.y, tail.transform.localEulerAngles.z - fromAngle);
			LeanTween.rotateLocal(tail.gameObject, new Vector3(tail.transform.localEulerAngles.x, tail.transform.localEulerAngles.y, tail.transform.localEulerAngles.z + (fromAngle * 2)), 0.875f).setLoopPingPong(-1);
		}
		
		animationsEnabled = true;
	}
	
	/// <summary>
	/// The eating coroutine is stopped by its string name, which matches how AnimateEating started
	/// it. Unity only stops string-started coroutines this way.
	/// </summary>
	public void Deactivate()
	{
		if(animatingEating) 
		{
			StopCoroutine("EatAnimation");
			animatingEating = false;
		}
		
		// Cancelling the tweens leaves the fins and tail at whatever angle they had reached. No
		// angle is restored here.
		if(LeanTween.isTweening(finLeft.gameObject)) 
		{
			LeanTween.cancel(finLeft.gameObject);
		}
		
		if(LeanTween.isTweening(finRight.gameObject)) 
		{
			LeanTween.cancel(finRight.gameObject);
		}
		
		if(LeanTween.isTweening(tail.gameObject)) 
		{
			LeanTween.cancel(tail.gameObject);
		}
		
		faces[0].SetActive(true);
		faces[1].SetActive(false);
		faces[2].SetActive(false);
		
		animationsEnabled = false;
	}
	
	/// <summary>
	/// Switches the fish to its submerged look and stops any eating animation first, so the
	/// face-swap steps cannot show a face afterwards.
	/// </summary>
	public void Dive()
	{	
		if(animatingEating)
		{
			StopCoroutine("EatAnimation");
			animatingEating = false;
		}
		
		// An effect asset is applied only if it is assigned. Otherwise the part keeps its current
		// artwork and still gets the tint below.
		if(svgFishEffect != null)
		{
			bodySVGRenderer.vectorGraphics = svgFishEffect;
		}
		
		if(svgFishFinEffect != null)
		{
			finRightSVGRenderer.vectorGraphics = finLeftSVGRenderer.vectorGraphics = svgFishFinEffect;
		}
		
		if(svgFishTailEffect != null)
		{
			tailSVGRenderer.vectorGraphics = svgFishTailEffect;
		}
		
		bodySVGRenderer.color = finLeftSVGRenderer.color = finRightSVGRenderer.color = tailSVGRenderer.color = colorSubmerged;
		
		// Moving all four parts to the Background layer draws them behind other sprites. Normalize
		// later moves them back to the Character layers.
		bodySVGRenderer.sortingLayerID = finLeftSVGRenderer.sortingLayerID = finRightSVGRenderer.sortingLayerID = tailSVGRenderer.sortingLayerID = sortinglayerBackground;
		
		// All faces and the hair are hidden, so only the tinted silhouette remains.
		faces[0].SetActive(false);
		faces[1].SetActive(false);
		faces[2].SetActive(false);
		
		if(hair != null)
		{
			hair.gameObject.SetActive(false);
		}
	}
	
	/// <summary>
	/// Works the same way as Dive, but uses the burned tint. Sorting layers are not changed, so the
	/// parts stay on whatever layers they were on.
	/// </summary>
	public void Burn()
	{
		if(animatingEating)
		{
			StopCoroutine("EatAnimation");
			animatingEating = false;
		}
		
		if(svgFishEffect != null)
		{
			bodySVGRenderer.vectorGraphics = svgFishEffect;
		}
		
		if(svgFishFinEffect != null)
		{
			finRightSVGRenderer.vectorGraphics = finLeftSVGRenderer.vectorGraphics = svgFishFinEffect;
		}
		
		if(svgFishTailEffect != null)
		{
			tailSVGRenderer.vectorGraphics = svgFishTailEffect;
		}
		
		bodySVGRenderer.color = finLeftSVGRenderer.color = finRightSVGRenderer.color = tailSVGRenderer.color = colorBurned;
		
		faces[0].SetActive(false);
		faces[1].SetActive(false);
		faces[2].SetActive(false);
		
		if(hair != null)
		{
			hair.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Restores the normal look after Dive or Burn: normal artwork where assigned, the colours
	/// stored by SetSkin, and the Character layers.
	/// </summary>
	public void Normalize()
	{
		if(svgFishNormal != null)
		{
			bodySVGRenderer.vectorGraphics = svgFishNormal;
		}
		
		if(svgFishFinNormal != null)
		{
			finRightSVGRenderer.vectorGraphics = finLeftSVGRenderer.vectorGraphics = svgFishFinNormal;
		}
		
		if(svgFishTailNormal != null)
		{
			tailSVGRenderer.vectorGraphics = svgFishTailNormal;
		}
		
		// The body goes on the middle layer and the fins and tail on the back layer, so they
		// render behind the body. Hair goes on the front layer.
		bodySVGRenderer.color = bodyDefaultColor;
		bodySVGRenderer.sortingLayerID = sortinglayerCharacterMiddle;
		finLeftSVGRenderer.color = finRightSVGRenderer.color = finDefaultColor;
		tailSVGRenderer.color = tailDefaultColor;
		finLeftSVGRenderer.sortingLayerID = finRightSVGRenderer.sortingLayerID = tailSVGRenderer.sortingLayerID = sortinglayerCharacterBack;
		
		// Face 0 is shown again. Dive and Burn hid all three faces.
		faces[0].SetActive(true);
		faces[1].SetActive(false);
		faces[2].SetActive(false);
		
		if(hair != null)
		{
			// Hair is re-enabled before its colour and layer are set, because Dive and Burn
			// deactivate the hair object.
			hair.gameObject.SetActive(true);
			
			hairSVGRenderer.color = hairDefaultColor;
			hairSVGRenderer.sortingLayerID = sortinglayerCharacterFront;
		}
	}
	
	/// <summary>
	/// Does nothing while an eating animation is already running or when animations are disabled,
	/// so repeated calls never overlap coroutines.
	/// </summary>
	public void AnimateEating()
	{
		if(!animatingEating && animationsEnabled) 
		{		
			animatingEating = true;
			StartCoroutine("EatAnimation");
		}
	}
	
	/// <summary>
	/// Cycles faces 0 → 1 → 2 → 1 → 0 in four steps of 1/40 s each. That is 4 × 0.025 = 0.1 s in
	/// total. Only then does it clear animatingEating, so a new start is blocked until the cycle
	/// ends.
	/// </summary>
	IEnumerator EatAnimation()
	{
		// Each step hides the current face before showing the next one, so exactly one face is
		// visible at a time.
		yield return new WaitForSeconds(1f / 40f);
		
		faces[0].SetActive(false);
		faces[1].SetActive(true);
		
		yield return new WaitForSeconds(1f / 40f);
		
		faces[1].SetActive(false);
		faces[2].SetActive(true);
		
		yield return new WaitForSeconds(1f / 40f);
		
		faces[2].SetActive(false);
		faces[1].SetActive(true);
		
		yield return new WaitForSeconds(1f / 40f);
		
		faces[1].SetActive(false);
		faces[0].SetActive(true);
		
		animatingEating = false;
	}

	public void EnableAnimations()
	{
		animationsEnabled = true;
	}

	/// <summary>
	/// Only blocks new eating animations. It does not stop a running eating coroutine or the sway
	/// tweens.
	/// </summary>
	public void DisableAnimations()
	{
		animationsEnabled = false;
	}
}
