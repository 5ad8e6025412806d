using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using static ConversationTree.PlatformingGameBehavior;

/// <summary>
/// Models a dialogue tree that interacts with CONTROLLER and CONVERSATIONDATA.
/// </summary>
public class ConversationTree
{
    /// <summary>
    /// The lines of dialogue that can appear in a given conversation.
    /// </summary>
    public List<DialogueLine> Dialogue;
    /// <summary>
    /// The lines of word games that can appear in a given conversation.
    /// </summary>
    public List<GameLine> Games; 
    /// <summary>
    /// The dialogue line that the player is currently viewing.
    /// </summary>
    [JsonIgnore]
    public DialogueLine CurrentDialogue;
    /// <summary>
    /// The wordgame line that the player is currently playing.
    /// </summary>
    [JsonIgnore]
    public GameLine CurrentGame;
    /// <summary>
    /// The Id of the line that the player is currently viewing.
    /// </summary>
    [JsonIgnore]
    public uint CurrentId; // This refers specifically to the ID of the dialogue or word game the player is currently viewing.

    /// <summary>
    /// Constructor used to build a barebones tree without pre-set DialogueLines or GameLines.
    /// Useful for adding lines to this one programmatically on-the-fly.
    /// </summary>
    public ConversationTree()
    {
        // Both lists start empty so that Find and LastOrDefault work without null checks.
        Dialogue = new List<DialogueLine>();
        Games = new List<GameLine>();
    }

    /// <summary>
    /// Constructor used to build a tree using premade DialogueLines and/or GameLines
    /// </summary>
    /// <param name="lines">DialogueLines used in this Conversation Tree</param>
    /// <param name="wordgames">GameLines used in this Conversation Tree</param>
    [JsonConstructor]
    public ConversationTree(List<DialogueLine> lines, List<GameLine> wordgames)
    {
        // The caller's lists are kept by reference, so later changes made through either side show
        // in both.
        Dialogue = lines;
        Games = wordgames;
    }

    /// <summary>
    /// Using the CurrentDialogue/CurrentGame and the JumpPattern of the CurrentDialogue/CurrentGame,
    /// determines which response is being chosen by the player in the dialogue tree.
    /// This version of the method is for navigating lines that have ONE available destination, and
    /// therefore do not branch.
    /// </summary>
    /// <returns>The new line loaded after accepting the Reply</returns>
    public uint Respond()
    {
        // Dialogue no longer branches, therefore it simply goes to the DefaultNext
        if (CurrentDialogue != null)
        {
            CurrentId = CurrentDialogue.DefaultNext;
            // This must run before the next line, because it reads CurrentDialogue.DefaultNext,
            // and the next line may set CurrentDialogue to null or to another line.
            CurrentGame = Games.Find(x => x.Id == CurrentDialogue.DefaultNext);
            // Dialogue is checked before games, so if both are set (one Id in both lists), the
            // dialogue's DefaultNext decides where to go. If no line has the Id, both become null
            // and later calls to Respond() leave CurrentId unchanged.
            CurrentDialogue = Dialogue.Find(x => x.Id == CurrentDialogue.DefaultNext);
        }
        // Gameline no longer branches, therefore it simply goes to the DefaultNext
        else if (CurrentGame != null)
        {
            CurrentId = CurrentGame.DefaultNext;
            // This must run before the next line, for the same reason: CurrentGame is still needed
            // to read DefaultNext.
            CurrentDialogue = Dialogue.Find(x => x.Id == CurrentGame.DefaultNext);
            CurrentGame = Games.Find(x => x.Id == CurrentGame.DefaultNext);
        }

        // If neither line is set, nothing moves and the same Id is returned again.
        return CurrentId;
    }

    /// <summary>
    /// Using the CurrentDialogue/CurrentGame and the JumpPattern of the CurrentDialogue/CurrentGame,
    /// determines which response is being chosen by the player in the dialogue tree.
    /// This version of the method is for navigating lines that have MULTIPLE branching destinations
    /// </summary>
    /// <param name="reply">The reply chosen by the player.</param>
    /// <returns>Id of the line being loaded next</returns>
    public uint Respond(Reply reply)
    {
        // A null reply, such as from InterpretPlatformingResults with no matching key, leaves the
        // position unchanged.
        if (reply != null)
        {
            // The destination is looked up in both lists, so it may be a dialogue line, a game
            // line, both, or neither.
            CurrentDialogue = Dialogue.Find(x => x.Id == reply.Destination);
            CurrentGame = Games.Find(x => x.Id == reply.Destination);
            CurrentId = reply.Destination;
        }

        // With a null reply this returns the Id that was current before the call.
        return reply != null ? reply.Destination : CurrentId;
    }

    /// <summary>
    /// Used to jump to any line in this tree in order to start the conversation at a specific point.
    /// </summary>
    /// <param name="LineIndex">The Id of the line you want to start at.</param>
    /// <returns></returns>
    public uint LoadLine(uint LineIndex)
    {
        // The Id is not checked. An Id that is in neither list leaves both current lines null, but
        // CurrentId still takes the value.
        CurrentDialogue = Dialogue.Find(x => x.Id == LineIndex);
        CurrentGame = Games.Find(x => x.Id == LineIndex);
        CurrentId = LineIndex;
        return LineIndex;
    }

    /// <summary>
    /// Deserializes serialized ConversationTrees created in this DialogueTreeWriter tool.
    /// </summary>
    /// <param name="filename">The path of which tree you want to deserialize.</param>
    /// <returns></returns>
    public static ConversationTree Deserialize(string filename)
    {
        using (StreamReader sr = new StreamReader(filename))
        {
            // CurrentDialogue, CurrentGame and CurrentId are JsonIgnore, so they are always
            // rebuilt below rather than read from the file.
            ConversationTree tree = JsonConvert.DeserializeObject<ConversationTree>(sr.ReadToEnd());
            // The start is whichever line has Id 0, wherever it sits in the list.
            tree.CurrentDialogue = tree.Dialogue.Find(x => x.Id == 0); // Start at the beginning.
            tree.CurrentGame = tree.Games.Find(x => x.Id == 0);
            tree.CurrentId = 0;
            return tree;
        }
    }

    // Used within SerializedTreeChoosing to set the line that's first loaded.
    public void SetToLastInTree()
    {
        // Always start at the END for now.
        CurrentDialogue = Dialogue.LastOrDefault();
        // Each list is taken by its order, not by the highest Id, so the dialogue and game chosen
        // may have different Ids. An empty list gives null. CurrentId is not touched here.
        CurrentGame = Games.LastOrDefault();
    }

    /// <summary>
    /// A line of dialogue or a wordgame
    /// </summary>
    public class Line
    {
        // Default Private Variables
        uint id;             // The ID of the current Line

        /// <summary>
        /// The Id of this line
        /// </summary>
        public uint Id
        {
            get { return id; }
            set { id = value; } // Should only be set by Conversation Tree
        }

        bool isTimed;        // False by default.

        /// <summary>
        /// Whether or not the line times out.
        /// </summary>
        public bool IsTimed
        {
            get { return isTimed; }
            set { isTimed = value; }
        }

        // If the Dialogue times out, how long does it take to timeout?
        float timeTotal;

        /// <summary>
        /// If the Dialogue times out, how long does it take to timeout?
        /// </summary>
        public float TimeTotal
        {
            get { return timeTotal; }
            set { timeTotal = value; }
        }

        // Does this line only go to ONE destination? (other than NextforNonBranching)
        // For GameLines, this should be used only by Timeouts.
        uint defaultNext;

        /// <summary>
        /// The default response for a given line.
        /// </summary>
        public uint DefaultNext
        {
            get { return defaultNext; }
            set { defaultNext = value; }
        }

        public Line(uint id, bool isTimed = false)
        {
            Id = id;
            IsTimed = isTimed;
            // For example, Id 4 gives DefaultNext 5. At uint.MaxValue this wraps to 0 in an
            // unchecked context.
            DefaultNext = Id + 1;
        }
    }

    public class DialogueLine : Line
    {
        string displayText;           // The text being displayed in the ATextbox.

        /// <summary>
        /// What the 'display text' of the DialogueLine is.
        /// </summary>
        public string DisplayText
        {
            get { return displayText; }
            set { displayText = value; }
        }

        string subtitleText;          // The text being display in the HTMLView.
        
        /// <summary>
        /// What the 'display text' of the subtitles, if any, are.
        /// </summary>
        public string SubtitleText
        {
            get { return subtitleText; }
            set { subtitleText = value; }
        }

        // Who's speaking.
        string speaker = "";

        public string Speaker
        {
            get { return speaker; }
            set { speaker = value; }
        }

        /// <summary>
        /// This is not stored in JSON, so after loading it is 0 until it is set.
        /// </summary>
        int backgroundImageId;

        /// <summary>
        /// The background of this line.
        /// </summary>
        [JsonIgnore] // CONTROLLER sets this from the keyed AName.
        public int BackgroundImageId
        {
            get { return backgroundImageId; }
            set { backgroundImageId = value; }
        }

        /// <summary>
        /// This starts as an empty list so AddNeighbor works on a new line. The setter can still
        /// replace it.
        /// </summary>
        List<Reply> neighbors = new List<Reply>();

        /// <summary>
        /// Not a real X property. Represents connections for multi-reply lines.
        /// </summary>
        public List<Reply> Neighbors
        {
            get { return neighbors; }
            set { neighbors = value; }
        }

        public enum WorldChange
        {
            SCREENSHAKE
        }

        string soundEffect; 

        /// <summary>
        /// What sound effect should be played as this line is displayed, if any.
        /// </summary>
        public string SoundEffect
        {
            get { return soundEffect; }
            set { soundEffect = value; }
        }

        List<string> soundEffects = new List<string>();

        /// <summary>
        /// List of all sound effects for this ConversationTree combined.
        /// </summary>
        public List<string> SoundEffects
        {
            get { return soundEffects; }
            set { soundEffects = value; }
        }

        string background;

        /// <summary>
        /// What background music should be playing until this point, if any?
        /// Using "" will stop the music.
        /// </summary>
        public string Background
        {
            get { return background; }
            set { background = value; }
        }

        Dictionary<string, string> sprite = new Dictionary<string, string>();

        /// <summary>
        /// Keys are character names, values are sprite change data.
        /// </summary>
        public Dictionary<string, string> Sprite
        {
            get { return sprite; }
            set { sprite = value; }
        }

        /// <summary>
        /// Constructor for a single DialogueLine
        /// </summary>
        /// <param name="id">ID of the line that we are starting at.</param>
        /// <param name="display">Text to display in the textbox.</param>
        /// <param name="subtitle">What subtitle text to display, if one is necessary.</param>
        [JsonConstructor]
        public DialogueLine(uint id, string display, string subtitle, bool isTimed) : base(id, isTimed)
        {
            DisplayText = display;
            SubtitleText = subtitle;
        }

        /// <summary>
        /// Adds a neighbor to an existing dialogueLine. Useful for branching lines.
        /// </summary>
        public void AddNeighbor(Reply reply)
        {
            Neighbors.Add(reply);
        }
    }
    
    public class GameLine : Line
    {
        string fullWord;

        /// <summary>
        /// The full word this game will establish as part of the story being told. 
        /// Currently unused, but will be useful for the 3D word game.
        /// </summary>
        public string FullWord
        {
            get { return fullWord; }
            set { fullWord = value; }
        }

        // Contains the various options to travel to with each answer. Key == answer.
        Dictionary<UpDownFlags, Reply> replies = new Dictionary<UpDownFlags, Reply>();

        /// <summary>
        /// The replies this GameLine contains. Key = a Flag representing a correct or incorrect answer (determined in GC).
        /// </summary>
        public Dictionary<UpDownFlags, Reply> Replies
        {
            get { return replies; }
            set { replies = value; }
        }

        // Contains the translated binary string for ease of conversion from Unity.
        string jumpPattern;

        /// <summary>
        /// The string version of the pattern the player will need to answer with. 
        /// </summary>
        public string JumpPattern
        {
            get { return jumpPattern; }
            set { jumpPattern = value; }
        }

        [JsonIgnore]
        public UpDownFlags UpDownFlags; // Contains the translated flags. Again, used for GC conversion.

        /// <summary>
        /// The constructor used to create a GameLine.
        /// </summary>
        /// <param name="id">The identifier to keep track of this game</param>
        /// <param name="fullWord">The full word intended to be part of the sentence</param>
        /// <param name="jumpPattern">A 3-digit string of 1's or 0's, interpreted by Unity.</param>
        [JsonConstructor]
        public GameLine(uint id, string fullWord, string jumpPattern, Dictionary<UpDownFlags, Reply> replies, bool isTimed) : base(id, isTimed)
        {
            FullWord = fullWord;
            JumpPattern = jumpPattern;

            // A null or empty pattern skips translation, so UpDownFlags keeps its default, None
            // (0). Passing null to TranslateStringToFlags would throw.
            if (!string.IsNullOrEmpty(jumpPattern))
            {
                // UpDownFlags is JsonIgnore, so this constructor is the only place it is rebuilt
                // from JumpPattern on load.
                UpDownFlags = TranslateStringToFlags(jumpPattern);
            }

            // This replaces the empty dictionary from the field initializer. The other constructor
            // keeps that empty dictionary, so every lookup returns null until Replies is set.
            Replies = replies;
        }

        /// <summary>
        /// A GameLine constructor that uses no jumppattern or replies. GC sets these things later.
        /// </summary>
        /// <param name="id"></param>
        public GameLine(uint id, string fullWord, bool isTimed) : base(id, isTimed)
        {
            FullWord = fullWord;
        }

        /// <summary>
        /// Translates a string of 1's and 0's into flags, one bit per character.
        /// </summary>
        /// <param name="StringToTranslate"></param>
        /// <returns></returns>
        public static PlatformingGameBehavior.UpDownFlags TranslateStringToFlags(string StringToTranslate)
        {
            PlatformingGameBehavior.UpDownFlags tempFlags = PlatformingGameBehavior.UpDownFlags.None;

            // Character x sets bit x, so the leftmost character is the lowest bit. For example,
            // "101" gives 1|4 = 5 (Hiragana1|Hiragana3), and "010" gives 2. Any character other
            // than '1', dashes included, leaves its bit clear.
            for(int x = 0; x < StringToTranslate.Length; x++)
            {
                if(StringToTranslate[x] == '1')
                {
                    // An int shift uses only the low 5 bits of its count, so a 33rd character
                    // would set bit 0 again. Characters past the third set bits that have no named
                    // member.
                    tempFlags = tempFlags | (UpDownFlags)(1 << x);
                }
            }

            return tempFlags;
        }

        /// <summary>
        /// Finds the Reply based off the flags that the player answered with.
        /// </summary>
        /// <param name="answer"></param>
        /// <returns></returns>
        public Reply InterpretPlatformingResults(PlatformingGameBehavior.UpDownFlags answer)
        {
            // Only an exact flag combination matches. An answer of 5 does not find a key of 1 or
            // 4.
            if (Replies.ContainsKey(answer))
            {
                return Replies[answer];
            }

            // A null result here makes Respond(Reply) keep the current line.
            return null;
        }
    }

    ///<summary>
    /// A reply has two destinations: where it leads, and where it goes afterwards.
    /// In addition, it also contains what will appear on the buttons. 
    ///</summary>
    ///  <remarks>
    /// In the updated NPC version, this will be what is for sale and the like. 
    ///  </remarks>
    public class Reply
    {
        // Two destinations
        public uint Source; // Where this reply begins.
        /// <summary>
        /// Respond(Reply) moves to this Id. Source is not read by the navigation code above.
        /// </summary>
        public uint Destination; // Where this reply leads to.
        public string DisplayText; // What appears on the button.
        public string SubtitleText; // Just a bit of last minute testing stuff, I know.
        public float SuavePoints; // The suave points this choice generates.

        /// <summary>
        /// Creates a reply with a destination and textboxes.
        /// </summary>
        /// <param name="destination">Where this reply leads to.</param>
        /// <param name="display">What are the buttons displayed as?</param>
        public Reply(uint source, uint destination, string display, string sub, float sp)
        {
            Source = source;
            Destination = destination;
            DisplayText = display;
            SubtitleText = sub;
            SuavePoints = sp;
        }
    }

    /// <summary>
    /// A container class for the Platforming Game. Contains the only existing UpDownFlags and an enum to check answers.
    /// Also useful for indexing innards that connect with strictly the platforming game and not the rest of the DialogueWriter
    /// application.
    /// </summary>
    public class PlatformingGameBehavior
    {
        // Used to construct a byteSelection.
        // Do NOT use an actual button press for any of these. Those are 1,2,4, and 8.
        public enum UpDownFlags
        {
            /// <summary>
            /// The values are powers of two so they can be ORed together. An all-zero or all-dash
            /// pattern gives 0.
            /// </summary>
            None = 0, // Will handle textpatterns with only dashes.
            Hiragana1 = 1, // あ
            Hiragana2 = 2, // う
            Hiragana3 = 4, // え
            /// <summary>
            /// -1 has every bit set, so it contains each single flag.
            /// </summary>
            Everything = -1, // Used in parsing.
        };
    }
}
