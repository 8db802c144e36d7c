/*
 * Asset holding one topic's keys and question texts, with a human and a replicant answer, each a
 * dialog key plus display text.
 */
using System;
using UnityEngine;

[Serializable]
public class VKTopicData : ScriptableObject
{
    public string TopicKey;
    public string QuestionKey;
    public string DisplayQuestion;
    public string ShortDisplayQuestion;
    public VKResponse HumanResponse;
    public VKResponse ReplicantResponse;
}

[Serializable]
public class VKResponse
{
    public string DialogKey;
    public string DisplayText;
}
