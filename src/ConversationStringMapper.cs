/*
 * Gives each distinct string a small integer id, counting up from 0 in first-seen order, and
 * returns that id wrapped by a factory the caller supplies. A reverse map turns ids back into
 * strings for logging. Ids are handed out under a lock, so concurrent callers never get two ids
 * for one string.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

public class ConversationStringMapper<T> {
    public const int MaxId = 4096;
    private readonly Func<int, T> _idCreator;

    private int _nextIndex = 0;
    private readonly ConcurrentDictionary<string, int> _stringToIndex = new ConcurrentDictionary<string, int>();
    private readonly ConcurrentDictionary<int, string> _indexToString = new ConcurrentDictionary<int, string>();
    
    public ConversationStringMapper(Func<int, T> idCreator) {
        _idCreator = idCreator;
    }

    /// <summary>
    /// An unknown or never-assigned id yields the fixed placeholder text instead of throwing.
    /// </summary>
    public string GetString(int index) {
        return _indexToString.TryGetValue(index, out var str) ? str : "StringNotFound";
    }

    public T this[string key] {
        get {
            if (!_stringToIndex.TryGetValue(key, out var index)) {
                // Re-checks inside the lock so two threads asking for the same new string share
                // one id; _nextIndex changes only in this block.
                lock ( _stringToIndex ) {
                    if (!_stringToIndex.TryGetValue(key, out index) ) {
                        // Ids end at MaxId - 1; a new name past it fails here and is not recorded.
                        if (_nextIndex >= MaxId) {
                            throw new Exception("Out Of String Ids");
                        }
                        index = _nextIndex;
                        ++_nextIndex;
                        _stringToIndex.TryAdd(key, index); 
                        _indexToString.TryAdd(index, key);
                    }
                }
            }

            return _idCreator(index);
        }
    }
}
