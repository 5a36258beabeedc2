using System;
using UnityEngine;

using System.Collections;
using System.Collections.Generic;
using Spine.Unity;

using Spine;
using Spine.Unity.Modules.AttachmentTools;

/// <summary>
/// Puts a new mesh in the slot that reuses the parent mesh's geometry but draws another atlas
/// region. After two seconds it swaps to a second region.
/// </summary>
public class LinkedMeshSample : MonoBehaviour
{
	SkeletonAnimation skeletonAnimation;

	[SpineSlot]
	public string slotName;

	[SpineSkin]
	[Header("Parent/Master Mesh")]
	public string skinOfParent;

	[SpineAttachment(true, false, false, "slotName")]
	public string parentAttachment;

	public AtlasAsset atlasAsset;

	[SpineAtlasRegion]
	public string regionName;

	[Header("New Linked Mesh")]
	public string linkedMeshName = "New Linked Mesh";

	[SpineAtlasRegion]
	public string anotherRegionForFun;

	IEnumerator Start()
	{
		// Requires a SkeletonAnimation on the same object.
		skeletonAnimation = GetComponent<SkeletonAnimation>();

		// 1. Find existing mesh
		var parentMesh = LinkedMeshUtilities.FindAttachment(skeletonAnimation.skeleton, slotName, skinOfParent, parentAttachment) as MeshAttachment;
		// The cast yields null both when nothing is found and when the attachment isn't a mesh.
		if (parentMesh == null)
		{
			Debug.LogError(parentAttachment + " in [" + skinOfParent + "] is not a MeshAttachment.");
			yield break;
		}

		// 2. Get the region you want to use to create your new mesh.
		var region = atlasAsset.GetAtlas().FindRegion(regionName);

		// 3b. Create and link the new mesh you want to link
		var newLinkedMesh = LinkedMeshUtilities.NewLinkedMeshAttachment(linkedMeshName, region, parentMesh);

		// Assign it.
		skeletonAnimation.skeleton.FindSlot(slotName).Attachment = newLinkedMesh;

		// Optional: Hold for a while.
		yield return new WaitForSeconds(2f);

		// 4. Optional: Applying loaded mesh with a different Atlas Region.
		var region2 = atlasAsset.GetAtlas().FindRegion(anotherRegionForFun);
		// SetRegion recomputes UVs by default so the new region shows.
		LinkedMeshUtilities.SetRegion(newLinkedMesh, region2);
	}

	public static class LinkedMeshUtilities
	{
		/// <summary>
		/// Finds an attachment given its skeleton, slot, skin, and attachment name.
		/// Returns null if no attachment is fond.</summary>
		public static Attachment FindAttachment(Skeleton skeleton, string slotName, string skinName, string attachmentName)
		{
			var slotIndex = skeleton.FindSlotIndex(slotName);
			// An empty skin name means the default skin.
			var skin = string.IsNullOrEmpty(skinName) ? skeleton.data.DefaultSkin : skeleton.data.FindSkin(skinName);
			var attachment = skin.GetAttachment(slotIndex, attachmentName);
			return attachment;
		}

		/// <summary>
		/// Returns a new MeshAttachment linked to parentMesh.</summary>
		public static MeshAttachment NewLinkedMeshAttachment(string attachmentName, AtlasRegion region, MeshAttachment parentMesh, bool inheritDeform = true)
		{
			if (string.IsNullOrEmpty(attachmentName))
				throw new System.ArgumentException("attachmentName can't be null or empty.", "attachmentName");
			if (region == null)
				throw new System.ArgumentNullException("region");
			if (parentMesh == null)
				throw new System.ArgumentNullException("parentMesh");

			var attachment = new MeshAttachment(attachmentName);
			// UVs are skipped here and computed once below, after the parent is linked.
			SetRegion(attachment, region, false);

			attachment.Path = attachmentName;
			// A white, fully opaque tint so the region's colours show unchanged.
			attachment.r = 1;
			attachment.g = 1;
			attachment.b = 1;
			attachment.a = 1;

			attachment.InheritDeform = inheritDeform;
			attachment.ParentMesh = parentMesh;
			attachment.UpdateUVs();
			return attachment;
		}

		/// <summary>
		/// Applies the settings and AtlasRegion to a MeshAttachment</summary>
		public static void SetRegion(MeshAttachment attachment, AtlasRegion region, bool updateUVs = true)
		{
			attachment.RendererObject = region;
			attachment.RegionU = region.u;
			attachment.RegionV = region.v;
			attachment.RegionU2 = region.u2;
			attachment.RegionV2 = region.v2;
			attachment.RegionRotate = region.rotate;
			attachment.regionOffsetX = region.offsetX;
			attachment.regionOffsetY = region.offsetY;
			attachment.regionWidth = region.width;
			attachment.regionHeight = region.height;
			attachment.regionOriginalWidth = region.originalWidth;
			attachment.regionOriginalHeight = region.originalHeight;
			if (updateUVs) attachment.UpdateUVs();
		}
	}
}
