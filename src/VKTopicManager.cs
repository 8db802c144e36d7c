/*
 * Builds a queue of question responses for one character. It shuffles a mix of matching and
 * non-matching response types, pairs them with shuffled topics and hands them out in order.
 */
using System.Collections.Generic;
using Syritro;
using UnityEngine;

public class VKTopicManager : MonoBehaviour
{
    private VKData _data;
    private Queue<VKQuestionResponse> _responseQueue = new Queue<VKQuestionResponse>();

    public void Load(VKData data)
    {
        _data = data;
        // "Is" responses use the character's own type, and "IsNot" responses use the other one.
        // For example, a replicant with IsResponses 3 and IsNotResponses 2 gets three Replicant
        // entries and two Human ones.
        VKResponseType trueVKType = data.CharacterType == VKCharacterType.Replicant
            ? VKResponseType.Replicant
            : VKResponseType.Human;
        VKResponseType falseVKType = data.CharacterType == VKCharacterType.Replicant
            ? VKResponseType.Human
            : VKResponseType.Replicant;

        List<VKResponseType> responseTypes = new List<VKResponseType>(_data.IsResponses + _data.IsNotResponses);

        for (int i = 0; i < _data.IsResponses; i++)
        {
            responseTypes.Add(trueVKType);
        }

        for (int i = 0; i < _data.IsNotResponses; i++)
        {
            responseTypes.Add(falseVKType);
        }

        responseTypes.Shuffle();

        VKTopicData[] vkTopics = data.Topics;
        vkTopics.Shuffle();
        int amountOfResponses = responseTypes.Count;

        // With 5 response types and only 4 topics, 4 entries are queued and the last shuffled type
        // is dropped.
        if (amountOfResponses > vkTopics.Length)
        {
            amountOfResponses = vkTopics.Length;
            Log.Warn(Tag.VK, "Not enough vk data for the desired amount of responses.");
        }

        for (int i = 0; i < amountOfResponses; i++)
        {
            // Setting the fields of an unassigned local works only because this is a struct; all
            // three fields are set before it is enqueued.
            VKQuestionResponse currentResponse;
            if (responseTypes[i] == VKResponseType.Replicant)
            {
                currentResponse.Response = vkTopics[i].ReplicantResponse;
            }
            else
            {
                currentResponse.Response = vkTopics[i].HumanResponse;
            }

            currentResponse.ResponseType = responseTypes[i];
            currentResponse.QuestionKey = vkTopics[i].QuestionKey;
            // Load does not clear the queue, so loading again without Unload appends to the old
            // entries.
            _responseQueue.Enqueue(currentResponse);
        }
    }

    public void Unload()
    {
        _responseQueue.Clear();
    }

    public VKQuestionResponse NextQuestionResponse()
    {
        // Queue.Dequeue throws InvalidOperationException once the queue is empty.
        return _responseQueue.Dequeue();
    }
}
