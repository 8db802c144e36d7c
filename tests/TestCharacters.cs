using System.Linq;
using Stubs;
using UnityEngine;

/// <summary>
/// Builders that several test classes share.
/// </summary>
public static class TestCharacters
{
    /// <summary>
    /// A character as its prefab would hold it, still inactive: an Animator with the controller, the
    /// bones (Root, Neck, Head and the eyes), a face skin whose Open pose turns a jaw bone, the
    /// facial lip-sync with its line clips, and the controller with linear look curves; on the
    /// given object (a prefab's root) or a new one.
    /// </summary>
    public static CharController Character(RuntimeAnimatorController controller = null, GameObject go = null, params AnimationClip[] lines)
    {
        go = go ?? new GameObject("Character");
        go.SetActive(false);
        var animator = go.AddComponent<Animator>();
        animator.runtimeAnimatorController = controller ?? AnimationHost.Controller("Character");
        var root = Bone(animator, HumanBodyBones.Hips, "Root", go.transform, Vector3.zero);
        var neck = Bone(animator, HumanBodyBones.Neck, "Neck", root, new Vector3(0, 1.5f, 0));
        var head = Bone(animator, HumanBodyBones.Head, "Head", neck, new Vector3(0, 0.1f, 0));
        var eyes = new[]
        {
            Bone(animator, HumanBodyBones.LeftEye, "LeftEye", head, new Vector3(-0.03f, 0.05f, 0.08f)),
            Bone(animator, HumanBodyBones.RightEye, "RightEye", head, new Vector3(0.03f, 0.05f, 0.08f))
        };
        var mesh = Prefabs.Child<SkinnedMeshRenderer>("Mesh", go.transform);
        mesh.sharedMaterial = Prefabs.NewMaterial("Face");

        var skeleton = ScriptableObject.CreateInstance<FaceFxSkeletonData>();
        skeleton.BoneRemaps = new[] { 0, 1 };
        skeleton.ParentList = new[] { -1, 0 };
        skeleton.BindPoses = new[] { Matrix4x4.identity, Matrix4x4.identity };
        var skin = go.AddComponent<FaceFxSkin>();
        skin.FaceFxSkelData = skeleton;
        skin.TargetRenderer = mesh;
        skin.HeadBone = head;
        skin.BoneRefValues = new[] { new FaceFxSkin.BoneRefValue { Rotation = Quaternion.identity }, new FaceFxSkin.BoneRefValue { Rotation = Quaternion.identity } };
        skin.BoneAnims = Enumerable.Range(0, 22).Select(i => new FaceFxSkin.BoneAnim { BoneTransforms = new FaceFxSkin.BoneAnimTransform[0] }).ToArray();
        skin.BoneAnims[0].BoneTransforms = new[] { new FaceFxSkin.BoneAnimTransform { boneId = 1, maxRot = Quaternion.Euler(20, 0, 0) } };
        go.AddComponent<CharacterFaceFx>().Conversations = lines;

        var look = ScriptableObject.CreateInstance<CharacterLookAtDef>();
        look.HeadMovement = look.EyeMovement = Prefabs.EaseCurve();
        look.BlinkProbability = 0f;
        var character = go.AddComponent<CharController>();
        character.LookAtIdle = character.LookAtDirect = look;
        character.RootBone = root;
        character.HeadParentBone = neck;
        character.HeadBone = head;
        character.EyeBones = eyes;
        character.Renderers = new Renderer[] { mesh };
        return character;
    }

    private static Transform Bone(Animator animator, HumanBodyBones bone, string name, Transform parent, Vector3 position)
    {
        var t = new GameObject(name).transform;
        t.SetParent(parent, false);
        t.localPosition = position;
        AnimationHost.SetBone(animator, bone, t);
        return t;
    }

    /// <summary>
    /// The conversation tool's controller visual prefab, with its five buttons.
    /// </summary>
    public static ConversationControllerVisual ConversationVisual()
    {
        return Host.Prefab<ConversationControllerVisual>("ConversationControllerVisual", visual => visual
            .Set("_topButton", Prefabs.Button("Top", visual.transform))
            .Set("_leftButton", Prefabs.Button("Left", visual.transform))
            .Set("_bottomButton", Prefabs.Button("Bottom", visual.transform))
            .Set("_rightButton", Prefabs.Button("Right", visual.transform))
            .Set("_appButton", Prefabs.Button("App", visual.transform))
            .Set("_voiceWaveformAnimator", visual.gameObject.AddComponent<Animator>()));
    }
}
