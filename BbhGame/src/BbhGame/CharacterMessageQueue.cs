/*
 * Holds character messages in a first-in, first-out list: AddMessage appends with a display time,
 * GetNextMessage removes and returns the oldest one, or null when the queue is empty.
 */
using System.Collections.Generic;
using UnityEngine;
using BelviMex.CoreClasses;

namespace BbhGame
{
  public class CharacterMessageQueue : LgBaseClass
  {
    #region Data
    private List<QueuedMessage> _PendingMessages = new List<QueuedMessage>();
    #endregion Data

    #region Client API
    public void AddMessage(string title, string message, CharacterType character, float displayTime = -1f)
    {
      // The default value -1 means no time was given. The time is then 3 seconds plus one second
      // per full 30 characters, using integer division: a 95-character message gets 3 + 3 = 6
      // seconds. The message must not be null in this case, because its Length is read.
      if(displayTime == -1f)
      {
        displayTime = Mathf.Max(2f, 3f + (message.Length / 30));
      }
      _PendingMessages.Add(new QueuedMessage(title, message, character, displayTime));
    }
    /// <summary>
    /// Removes from index 0, so messages come out in the order they were added.
    /// </summary>
    public QueuedMessage GetNextMessage()
    {
      QueuedMessage returnMessage = null;
      if(_PendingMessages.Count > 0)
      {
        returnMessage = _PendingMessages[0];
        _PendingMessages.RemoveAt(0);
      }
      return returnMessage;
    }
    public void ClearAllMessages()
    {
      if(_PendingMessages != null)
      {
        _PendingMessages.Clear();
      }
    }
    #endregion Client API

    #region Messages
    /// <summary>
    /// A plain record of one queued message: title, text, speaking character and display time in
    /// seconds.
    /// </summary>
    public class QueuedMessage
    {
      public string Title;
      public string Message;
      public CharacterType Character;
      public float DisplayTime;

      public QueuedMessage(string title, string message, CharacterType character, float displayTime)
      {
        Title = title;
        Message = message;
        Character = character;
        DisplayTime = displayTime;
      }
    }
    #endregion Messages
  }
}
