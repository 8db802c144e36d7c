/*
 * Asset storing skeleton arrays per bone plus a head bone index.
 */
using UnityEngine;

public class FaceFxSkeletonData : ScriptableObject
{
	public						int[]			BoneRemaps;
	public						int[]			ParentList;
	public						Matrix4x4[]		BindPoses;
	public						int				HeadBoneId;
	public						string[]		BonePaths;
}
