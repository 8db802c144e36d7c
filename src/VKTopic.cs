/*
 * User choice backed by a topic asset. The data-only constructor takes its key and texts from that
 * asset, and the response and question properties read through to the asset.
 */
using Syritro;
using UnityEngine;

public class VKTopic : UserChoice
{
    private readonly VKTopicData _data;

    public VKTopic(string key, string shortText, string fullText, VKTopicData data) : base(key, shortText, fullText)
    {
        _data = data;
    }

    public VKTopic(VKTopicData data) : base(data.TopicKey, data.ShortDisplayQuestion, data.DisplayQuestion)
    {
        _data = data;
    }

    public VKResponse HumanResponse
    {
        get { return _data.HumanResponse; }
    }

    public VKResponse ReplicantResponse
    {
        get { return _data.ReplicantResponse; }
    }

    public string QuestionKey
    {
        get { return _data.QuestionKey; }
    }
}
