/*
 * Drives a skinned mesh's facial bones by writing a per-bone skin matrix array into the renderer's
 * materials rather than moving bone transforms. Awake builds child lists and index maps between
 * local bones and renderer slots, then caches reference poses. SetAmount stores per-channel
 * weights and flags a change. Each LateUpdate, while the renderer is visible and a change is
 * pending, UpdateAnimation poses the touched bones and marks them and their descendants dirty.
 * UpdateAbsoluteTms then walks down from the head bone, and UpdateSkinMatrices builds skin
 * matrices on a compute shader or the CPU before UpdateSkin uploads them.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using UnityEngine;

public class FaceFxSkin : MonoBehaviour {

    /// <summary>
    /// Slot count of the renderer-side arrays; _rendererToLocal and _skinMatrices have this many
    /// entries, and both skinning loops visit all of them.
    /// </summary>
    private const int boneCount = 160;
    public FaceFxSkeletonData FaceFxSkelData;

    /// <summary>
    /// _childLists[b] holds every local index whose ParentList entry is b, used by the recursive
    /// walks to reach descendants.
    /// </summary>
    private List<int>[] _childLists;
    /// <summary>
    /// Renderer slot to local bone, or -1 when no local bone maps to that slot.
    /// </summary>
    private int[] _rendererToLocal;

    /// <summary>
    /// Local bone to renderer slot; it is FaceFxSkelData.BoneRemaps itself, and its length sets the
    /// local bone count.
    /// </summary>
    private int[] _localToRenderer;
    private Matrix4x4 _headNodeTm;
    private Matrix4x4 _RendererTm;
    private Matrix4x4[] _localTms;
    /// <summary>
    /// Reference pose copied from BoneRefValues; UpdateAnimation restarts from it every update and
    /// writes the posed result into _localRotations and _localPositions.
    /// </summary>
    private Quaternion[] _localBpRotations;
    private Quaternion[] _localRotations;
    private Vector3[] _localBpPositions;
    private Vector3[] _localPositions;

    /// <summary>
    /// Absolute matrix per local bone in the renderer's local frame, filled from the head bone
    /// downward.
    /// </summary>
    private Matrix4x4[] _absTms;
    private Matrix4x4[] _skinMatrices;
    public Transform HeadBone;
    public Transform RootBone;

    /// <summary>
    /// Local bones whose skin matrix is recomputed this update; emptied at the end of
    /// UpdateSkinMatrices.
    /// </summary>
    private HashSet<int> _dirtybones = new HashSet<int>();
    private bool _rendererVisible;
    private bool _visibilityDirty;
    private bool _amountsChanged;

    private const string _shaderTmName = "_SkinAnim";

    /// <summary>
    /// A channel's enum value is also its index into BoneAnims and _boneAnimAmounts, so BoneAnims
    /// must be ordered like this enum.
    /// </summary>
    public enum BoneAnimType {
        Open,
        W,
        PBM,
        FV,
        ShCh,
        Wide,
        TBack,
        TRoof,
        TTeeth,
        Eyebrow_Raise,
        Blink,
        Squint,
        Head_Pitch_Pos,
        Head_Pitch_Neg,
        Head_Yaw_Pos,
        Head_Yaw_Neg,
        Head_Roll_Pos,
        Head_Roll_Neg,
        Eyes_Yaw_Pos,
        Eyes_Yaw_Neg,
        Eyes_Pitch_Pos,
        Eyes_Pitch_Neg
    }

    [System.Serializable]
    public class BoneAnimTransform {
        public int boneId;
        public Vector3 maxPos = Vector3.zero;
        public Quaternion maxRot = Quaternion.identity;
        public Vector3 maxScale = Vector3.one;
    }

    [System.Serializable]
    public class BoneAnim {
        [SerializeField]
        public BoneAnimTransform[] BoneTransforms;
    }

    [System.Serializable]
    public class BoneRefValue {
        public Quaternion Rotation;
        public Vector3 Position;
    }
    public SkinnedMeshRenderer TargetRenderer;
    public BoneRefValue[] BoneRefValues;
    public BoneAnim[] BoneAnims;

    private float[] _boneAnimAmounts ;
    private bool _initatated=false;

    /// <summary>
    /// Stores a weight only when it differs from the stored one by more than Mathf.Epsilon, then
    /// flags a change. The six Head_* channels are dropped, so their weights stay zero.
    /// </summary>
    public void SetAmount(BoneAnimType animType, float amount) {
        if ( !_initatated ) return; 
        if ( animType == BoneAnimType.Head_Pitch_Pos ||
             animType == BoneAnimType.Head_Pitch_Neg ||
             animType == BoneAnimType.Head_Roll_Pos ||
             animType == BoneAnimType.Head_Roll_Neg ||
             animType == BoneAnimType.Head_Yaw_Pos ||
             animType == BoneAnimType.Head_Yaw_Neg) return;
        float amountDelta = Mathf.Abs(_boneAnimAmounts[(int)animType] - amount);
        if (amountDelta > Mathf.Epsilon) {
            _boneAnimAmounts[(int)animType] = amount;
            _amountsChanged = true;
        }
    }

    public ComputeShader _skinMatrixShader;
    private int _kernelHandle;
    ComputeBuffer _dataBuffer;
    private MatrixGroup[] _matrices;
    readonly Matrix4x4 _IdentityMatrix = Matrix4x4.identity;

    /// <summary>
    /// FaceFxSkelData.ParentList, BindPoses and BoneRefValues need one entry per local bone, with
    /// -1 in ParentList marking a bone that has no parent.
    /// </summary>
    void Awake() {
        _rendererVisible = TargetRenderer.isVisible;
        _localToRenderer = FaceFxSkelData.BoneRemaps;
        List<int> remapList = new List<int>(FaceFxSkelData.BoneRemaps);
        _childLists = new List<int>[FaceFxSkelData.BoneRemaps.Length];
        // Quadratic scan: for each local bone, collect every bone that names it as parent.
        for (int localBone = 0; localBone < _localToRenderer.Length; localBone++) {
            List<int> childList = new List<int>();
            for (int childBone = 0; childBone < FaceFxSkelData.ParentList.Length; childBone++) {
                if (FaceFxSkelData.ParentList[childBone] == localBone) {
                    childList.Add(childBone);
                }
            }
            _childLists[localBone] = childList;
        }
        _localTms = new Matrix4x4[_localToRenderer.Length];
        _localBpPositions = new Vector3[_localToRenderer.Length];
        _localBpRotations = new Quaternion[_localToRenderer.Length];
        _localRotations = new Quaternion[_localToRenderer.Length];
        _localPositions = new Vector3[_localToRenderer.Length];
        _absTms = new Matrix4x4[_localToRenderer.Length];
        _boneAnimAmounts = new float[BoneAnims.Length];

        _rendererToLocal = new int[boneCount];
        _skinMatrices = new Matrix4x4[boneCount];
        for (int i = 0; i < _rendererToLocal.Length; i++) {
            // IndexOf gives the first local bone mapped to slot i, or -1; every slot starts as
            // identity.
            _rendererToLocal[i] = remapList.IndexOf(i);
            _skinMatrices[i] = Matrix4x4.identity;
        }

        for (int i = 0; i < _localToRenderer.Length; i++) {
            Matrix4x4 bindPose = FaceFxSkelData.BindPoses[i];
            int parentId = FaceFxSkelData.ParentList[i];

            if (parentId != -1) {
                Matrix4x4 parentBindPose = FaceFxSkelData.BindPoses[FaceFxSkelData.ParentList[i]];
                // Local matrix from bind poses: parent bind pose times the inverse of the bone's
                // own. Bones without a parent get none here.
                _localTms[i] = parentBindPose * bindPose.inverse;
            }
            _localRotations[i] = Quaternion.identity;
            _localPositions[i] = Vector3.zero;
            _localBpRotations[i] = BoneRefValues[i].Rotation;
            _localBpPositions[i] = BoneRefValues[i].Position;
        }
        UpdateSkin();
        // The buffer holds 64 groups, so on this path the local bone count must not exceed 64.
        // Each group is three 4x4 float matrices, 192 bytes.
        if ( _skinMatrixShader ) {
            _matrices = new MatrixGroup[64];
            int stride = Marshal.SizeOf(new MatrixGroup());
            _dataBuffer = new ComputeBuffer(_matrices.Length, stride);
            _kernelHandle = _skinMatrixShader.FindKernel("CSMain");
        }
        _initatated = true;
    }

    void OnEnable() {
        // Unity runs Awake before OnEnable, so enabling zeroes the weights of an initialised
        // component and queues a recompute.
        Reset();
    }

    void OnDestroy() {
        if (_dataBuffer != null) {
            _dataBuffer.Release();
        }
    }

    /// <summary>
    /// Zeroes every channel and forces the next visible LateUpdate to recompute.
    /// </summary>
    public void Reset() {
        if ( !_initatated ) return;
        for (int i = 0; i < _boneAnimAmounts.Length; i++) {
            _boneAnimAmounts[i] = 0;
        }
        _amountsChanged = true;
    }

    public void ForceUpdate() {
        _amountsChanged = true;
    }

    /// <summary>
    /// _visibilityDirty stays set while hidden, so becoming visible again zeroes the weights. The
    /// steps must run in this order: animation, absolute matrices, skin matrices, upload.
    /// </summary>
    void LateUpdate() {
        bool visible = TargetRenderer.isVisible;
        if (visible != _rendererVisible) {
            _visibilityDirty = true;
            _rendererVisible = visible;
        }
        if (_visibilityDirty) {
            if (visible) {
                Reset();
            }
        }
        if (_rendererVisible && _amountsChanged) {
            _headNodeTm.SetTRS(HeadBone.localPosition, HeadBone.localRotation, HeadBone.localScale);
            _RendererTm.SetTRS(TargetRenderer.transform.localPosition, TargetRenderer.transform.localRotation, TargetRenderer.transform.localScale);
            UpdateAnimation();
            if (_visibilityDirty) {
                _dirtybones.Clear();
            }
            UpdateAbsoluteTms();
            UpdateSkinMatrices();
            UpdateSkin();
        }
    }

    /// <summary>
    /// Two channels on one bone add their offsets and chain their rotations; for example, maxPos
    /// (0, 0.02, 0) at weight 0.5 moves the bone 0.01 up. Quaternion.Lerp clamps its factor to
    /// 0..1, so weights outside that range keep scaling position but not rotation.
    /// </summary>
    private void UpdateAnimation() {
        System.Array.Copy(_localBpPositions, _localPositions, _localBpPositions.Length);
        System.Array.Copy(_localBpRotations, _localRotations, _localBpRotations.Length);
        for (int i = 0; i < BoneAnims.Length; i++) {
            BoneAnim boneAnim = BoneAnims[i];
            float amount = _boneAnimAmounts[i];
            // Near-zero amounts stay out of the dirty set, so their bones get identity skin
            // matrices on the CPU path; their local matrices go back to the reference pose, which
            // dirty children and the GPU path read (a bone another channel moves is set below).
            if (Mathf.Abs(amount) > 0.0001f) {
                for (int j = 0; j < boneAnim.BoneTransforms.Length; j++) {
                    BoneAnimTransform tm = boneAnim.BoneTransforms[j];
                    int boneId = tm.boneId;
                    _dirtybones.Add(boneId);
                    _localPositions[boneId] += tm.maxPos * amount;
                    _localRotations[boneId] *= Quaternion.Lerp(Quaternion.identity, tm.maxRot, amount);
                }
            } else {
                for (int j = 0; j < boneAnim.BoneTransforms.Length; j++) {
                    int boneId = boneAnim.BoneTransforms[j].boneId;
                    _localTms[boneId].SetTRS(_localBpPositions[boneId], _localBpRotations[boneId], Vector3.one);
                }
            }
        }
        foreach (int boneId in _dirtybones) {
            _localTms[boneId].SetTRS(_localPositions[boneId], _localRotations[boneId], Vector3.one);
        }
        // Copied to a list because AppendChildrenToDirty adds to the set, and a HashSet cannot
        // change while it is enumerated.
        List<int> dirtyEnum = _dirtybones.ToList();
        foreach (int boneId in dirtyEnum) {
            AppendChildrenToDirty(boneId);
        }
    }

    /// <summary>
    /// Repeated bones add nothing to the set, though their subtrees are walked again.
    /// </summary>
    private void AppendChildrenToDirty(int boneId) {
        _dirtybones.Add(boneId);
        foreach (int childId in _childLists[boneId]) {
            AppendChildrenToDirty(childId);
        }
    }

    private void UpdateAbsoluteTms() {

        // Head local TRS taken into the renderer's local frame; only the head bone's subtree is
        // refreshed below it.
        _absTms[FaceFxSkelData.HeadBoneId] = _RendererTm.inverse * _headNodeTm;
        List<int> childList = _childLists[FaceFxSkelData.HeadBoneId];
        foreach (int childId in childList) {
            UpdateAbsoluteTms(childId);
        }
    }

    private void UpdateAbsoluteTms(int bone) {
        // Depth-first, so a parent's absolute matrix is written before its children read it.
        _absTms[bone] = _absTms[FaceFxSkelData.ParentList[bone]] * _localTms[bone];
        List<int> childList = _childLists[bone];
        foreach (int childId in childList) {
            UpdateAbsoluteTms(childId);
        }
    }

    private void UpdateSkin() {

        // Unity's Renderer.materials hands back this renderer's own material instances, and each
        // receives the array.
        foreach (Material mat in TargetRenderer.materials) {
            mat.SetMatrixArray(_shaderTmName, _skinMatrices);
        }
    }

    private struct MatrixGroup {
        public Matrix4x4 Abstm;
        public Matrix4x4 BindPose;
        public Matrix4x4 result;
    }

    private void UpdateSkinMatrices() {
        // On the CPU path, a dirty slot becomes absolute × bind pose × rootMatrix, the inverse of
        // the head's absolute matrix; other slots become identity. The GPU path updates every
        // mapped slot except the head bone's, leaving those and unmapped slots unchanged.
        Matrix4x4 rootMatrix = (_RendererTm.inverse * _headNodeTm).inverse;

        if (_skinMatrixShader) {
            _skinMatrixShader.SetFloats("RootMatrix", rootMatrix.ToFloats());
            for (int i = 0; i < _absTms.Length; i++) {
                _matrices[i].Abstm = _absTms[i];
                _matrices[i].BindPose = FaceFxSkelData.BindPoses[i];
            }
            _dataBuffer.SetData( _matrices );
            _skinMatrixShader.SetBuffer(_kernelHandle, "matrices", _dataBuffer);
            _skinMatrixShader.Dispatch(_kernelHandle, 8, 1, 1);
            // GetData waits for the dispatch to finish, so results are available in this same
            // frame.
            _dataBuffer.GetData(_matrices);
            for (int i = 0; i < boneCount; i++) {
                int remapId = _rendererToLocal[i];
                if (remapId != -1 && remapId != FaceFxSkelData.HeadBoneId) {
                    _skinMatrices[i] = _matrices[remapId].result;
                }
            }
        } else {
            for (int i = 0; i < boneCount; i++) {
                int remapId = _rendererToLocal[i];
                // Contains(-1) is false, so unmapped slots become identity too.
                if (_dirtybones.Contains(remapId)) {
                    _skinMatrices[i] =
                                      _absTms[remapId] *
                                      FaceFxSkelData.BindPoses[remapId] *
                                      rootMatrix;
                } else {
                    _skinMatrices[i] = _IdentityMatrix;
                }
            }
        }
        _dirtybones.Clear();
        _visibilityDirty = false;
        _amountsChanged = false;
    }
}

internal static class MatrixUtil {
    /// <summary>
    /// Elements column by column, m00, m10, m20, m30 first.
    /// </summary>
    public static float[] ToFloats(this Matrix4x4 m) {
        return new float[] {
            m.m00, m.m10, m.m20, m.m30,
            m.m01, m.m11, m.m21, m.m31,
            m.m02, m.m12, m.m22, m.m32,
            m.m03, m.m13, m.m23, m.m33
        };
    }
}
