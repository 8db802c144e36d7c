/*
 * Shows a response tally on three text meshes, plus a note giving the data asset's total question
 * count. Start fills in the note and shows a newly constructed tally, and the engine then calls
 * UpdateNotepad after each attempt.
 */
using UnityEngine;

public class VKNotepad : MonoBehaviour
{
    private const string NOTE = "You only have\n{0} questions\nmake them count";

    [SerializeField] private TextMesh _humanTally;
    [SerializeField] private TextMesh _neutralTally;
    [SerializeField] private TextMesh _replicantTally;

    [SerializeField] private TextMesh _note;

    [SerializeField] private VKData _vkData;

    // Use this for initialization
    void Start ()
    {
        UpdateNotepad(new VKResponseTally());

        _note.text = string.Format(NOTE, _vkData.TotalQuestions);
    }

    public void UpdateNotepad(VKResponseTally responseTally)
    {
        _humanTally.text = responseTally.Human.ToString();
        _neutralTally.text = responseTally.Inconclusive.ToString();
        _replicantTally.text = responseTally.Replicant.ToString();
    }
}
