/*
 * A WPF editor for a conversation tree of numbered entries, each held either as a dialogue line
 * (speaker text, background, sound effect, sprite emotes and replies with display and subtitle
 * text) or as a game line (a word, a jump pattern and replies keyed by flags). Navigation handlers
 * create blank entries on demand, bind the chosen entry as DataContext through SetDataContext,
 * refill the three reply slots through FindReplies and then call SaveChanges, which writes the
 * whole tree to "<FileName>.json". The IsAGame checkbox picks which list a new or converted entry
 * goes into, and DialogueMode or GameMode enables the matching fields. conTreeIndex, currentLine
 * and conTree.CurrentDialogue or CurrentGame must all point at the same entry, because the reply,
 * delete and sprite handlers read whichever of them suits their mode. ReadIn replaces conTree
 * wholesale and guarantees an entry with id 0.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using static ConversationTree;
using static ConversationTree.PlatformingGameBehavior;

namespace DialogueWriter
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// The entry bound as DataContext; every path that changes the current entry also sets
        /// conTree.CurrentDialogue or CurrentGame to this same object.
        /// </summary>
        private Line currentLine;
        /// <summary>
        /// Id of the entry being edited; reply handlers stamp it as each new reply's Source, and
        /// the dialogue-mode lookups filter replies by it.
        /// </summary>
        public int conTreeIndex;
        /// <summary>
        /// Upper bound for ids typed into GoTo and the reply destination boxes, which must lie in
        /// [0, maxLines); it also sets the initial list capacities and the range scanned by
        /// PrintOutLines and DeleteAllAfter.
        /// </summary>
        int maxLines = 2000;
        /// <summary>
        /// ReadIn assigns a new tree here, so code must read conTree afresh rather than keep
        /// references to its lists.
        /// </summary>
        public ConversationTree conTree = new ConversationTree();

        public MainWindow()
        {
            InitializeComponent();
            // Capacity only preallocates storage; Add still grows the lists past maxLines.
            conTree.Dialogue.Capacity = maxLines;
            conTree.Games.Capacity = maxLines;

            // Seeds id 0 as a dialogue line so the window has an entry to bind before any file is
            // loaded.
            conTree.Dialogue.Add(new DialogueLine(0u, "", "", false));

            conTree.CurrentDialogue = conTree.Dialogue[0];
            conTree.CurrentDialogue.Background = "";
            conTree.CurrentDialogue.SoundEffect = "";
            currentLine = conTree.CurrentDialogue;
            DataContext = currentLine;
        }

        #region Button Clicks

        private void GoTo(object sender, RoutedEventArgs e)
        {
            var tempId = conTreeIndex;
            // TryParse writes its result straight into conTreeIndex, and writes 0 on failure,
            // which is why the old value is kept in tempId first.
            if(int.TryParse(goToBlock.Text, out conTreeIndex) && conTreeIndex < maxLines && conTreeIndex >= 0)
            {
                // Fills the gap between the end of the dialogue list and the target. For example,
                // with dialogue ids 0 and 1 (Count 2) and a target of 4, ids 2, 3 and 4 are
                // checked, and any id found in neither list gets a blank entry whose kind follows
                // the IsAGame checkbox.
                if(conTreeIndex >= conTree.Dialogue.Count)
                {
                    for(int i = conTree.Dialogue.Count; i <= conTreeIndex; i++)
                    {
                        // The check avoids a second entry for an id that already lives in the
                        // games list.
                        if(FindItem(i) == null)
                        {
                            AddBlank(i);
                        }
                    }
                }

                SetDataContext(conTreeIndex);
            }
            else
            {
                // Covers both a parse failure and an out-of-range number, which TryParse has
                // already written into conTreeIndex.
                conTreeIndex = tempId;
            }

            // The slots are refreshed and the tree saved even when the typed id was rejected.
            FindReplies();
            SaveChanges();
        }

        private void Prev(object sender, RoutedEventArgs e)
        {
            // At id 0 the click does nothing, so ids never go negative.
            if(conTreeIndex != 0)
            {
                if (FindItem(conTreeIndex - 1) != null)
                {
                    SetDataContext(--conTreeIndex);
                }
                else
                {
                    // AddBlank picks the new entry's kind from the checkbox as it stands, then
                    // SetDataContext sets the mode to match the entry it finds.
                    AddBlank(--conTreeIndex);
                    SetDataContext(conTreeIndex);
                }

                FindReplies();
                SaveChanges();
            }
        }

        private void Next(object sender, RoutedEventArgs e)
        {
            // Only stops at exactly maxLines, so stepping forward one id at a time can reach an id
            // equal to maxLines.
            if(conTreeIndex != maxLines)
            {
                if (FindItem(conTreeIndex + 1) != null)
                {
                    SetDataContext(++conTreeIndex);
                }
                else
                {
                    AddBlank(++conTreeIndex);
                    SetDataContext(conTreeIndex);
                }

                FindReplies();
                SaveChanges();
            }
        }

        /// <summary>
        /// Saves the first reply slot. Nothing happens unless the destination is an integer in [0,
        /// maxLines) and the suave box parses as a float, and in that case the button stays
        /// enabled.
        /// </summary>
        private void Reply1(object sender, RoutedEventArgs e)
        {
            if (int.TryParse(Reply1Destination.Text, out int destination) && float.TryParse(Reply1Suave.Text, out float suave) && destination < maxLines && destination >= 0)
            {
                if (IsAGame.IsChecked == false)
                {
                    // Find the thing we're searching for
                    var answer = conTree.CurrentDialogue.Neighbors.Find(x => x.Destination == destination && x.Source == conTreeIndex);
                    if (answer == null)
                    {
                        // Slot 1 shows the first of this line's replies, so that is the one
                        // replaced. The new reply is appended at the end: with replies to 5, 7 and
                        // 9 in slots 1 to 3, saving slot 1 with destination 8 removes 5 and
                        // appends 8, and the next refresh shows 7, 9 and 8.
                        List<Reply> validReplies = conTree.CurrentDialogue.Neighbors.FindAll(x => x.Source == conTreeIndex);
                        if (validReplies.Count > 0)
                        {
                            conTree.CurrentDialogue.Neighbors.Remove(validReplies[0]);
                        }
                        conTree.CurrentDialogue.Neighbors.Add(new Reply((uint)conTreeIndex, (uint)destination, Reply1Display.Text, Reply1Sub.Text, suave));
                    }
                    else
                    {
                        answer.Source = (uint)conTreeIndex;
                        answer.Destination = (uint)destination;
                        answer.DisplayText = Reply1Display.Text;
                        answer.SubtitleText = Reply1Sub.Text;
                        answer.SuavePoints = suave;
                    }
                }
                else
                {
                    // Game replies are keyed by the flags parsed from the slot's flag text, so two
                    // slots with the same flag text edit the same entry. When the key is new, the
                    // entry FindReplies showed in slot 1 (enumeration position 0) is dropped
                    // before the new one is added.
                    if(!conTree.CurrentGame.Replies.ContainsKey(GameLine.TranslateStringToFlags(Reply1Flag.Text)))
                    {
                        if(conTree.CurrentGame.Replies.Count > 0)
                        {
                            conTree.CurrentGame.Replies.Remove(conTree.CurrentGame.Replies.Keys.ElementAt(0));
                        }
                        // Game replies carry no display or subtitle text, which is why those boxes
                        // are disabled in game mode.
                        conTree.CurrentGame.Replies.Add(GameLine.TranslateStringToFlags(Reply1Flag.Text), new Reply((uint)conTreeIndex, (uint)destination, "", "", suave));
                    }
                    else
                    {
                        conTree.CurrentGame.Replies[GameLine.TranslateStringToFlags(Reply1Flag.Text)].Source = (uint)conTreeIndex;
                        conTree.CurrentGame.Replies[GameLine.TranslateStringToFlags(Reply1Flag.Text)].Destination = (uint)destination;
                        conTree.CurrentGame.Replies[GameLine.TranslateStringToFlags(Reply1Flag.Text)].SuavePoints = suave;
                    }
                }
                // Stays disabled until Reply1Changed sees another edit in the slot.
                Reply1Button.IsEnabled = false;
                SaveChanges();
            }
        }

        /// <summary>
        /// Same as Reply1 for the second slot: an unmatched destination replaces this line's second
        /// reply only when at least two exist, otherwise the new reply is simply appended.
        /// </summary>
        private void Reply2(object sender, RoutedEventArgs e)
        {
            if (int.TryParse(Reply2Destination.Text, out int destination) && float.TryParse(Reply2Suave.Text, out float suave) && destination < maxLines && destination >= 0)
            {
                if (IsAGame.IsChecked == false)
                {
                    // Find the thing we're searching for
                    var answer = conTree.CurrentDialogue.Neighbors.Find(x => x.Destination == destination && x.Source == conTreeIndex);
                    if (answer == null)
                    {
                        var validReplies = conTree.CurrentDialogue.Neighbors.FindAll(x => x.Source == conTreeIndex);
                        if (validReplies.Count > 1)
                        {
                            conTree.CurrentDialogue.Neighbors.Remove(validReplies[1]);
                        }
                        conTree.CurrentDialogue.Neighbors.Add(new Reply((uint)conTreeIndex, (uint)destination, Reply2Display.Text, Reply2Sub.Text, suave));
                    }
                    else
                    {
                        answer.Source = (uint)conTreeIndex;
                        answer.Destination = (uint)destination;
                        answer.DisplayText = Reply2Display.Text;
                        answer.SubtitleText = Reply2Sub.Text;
                        answer.SuavePoints = suave;
                    }
                }
                else
                {
                    if (!conTree.CurrentGame.Replies.ContainsKey(GameLine.TranslateStringToFlags(Reply2Flag.Text)))
                    {
                        if (conTree.CurrentGame.Replies.Count > 1)
                        {
                            conTree.CurrentGame.Replies.Remove(conTree.CurrentGame.Replies.Keys.ElementAt(1));
                        }
                        conTree.CurrentGame.Replies.Add(GameLine.TranslateStringToFlags(Reply2Flag.Text), new Reply((uint)conTreeIndex, (uint)destination, "", "", suave));
                    }
                    else
                    {
                        conTree.CurrentGame.Replies[GameLine.TranslateStringToFlags(Reply2Flag.Text)].Source = (uint)conTreeIndex;
                        conTree.CurrentGame.Replies[GameLine.TranslateStringToFlags(Reply2Flag.Text)].Destination = (uint)destination;
                        conTree.CurrentGame.Replies[GameLine.TranslateStringToFlags(Reply2Flag.Text)].SuavePoints = suave;
                    }
                }
                Reply2Button.IsEnabled = false;
                SaveChanges();
            }
        }

        /// <summary>
        /// Same as Reply1 for the third slot, replacing this line's third reply or game entry only
        /// when at least three exist.
        /// </summary>
        private void Reply3(object sender, RoutedEventArgs e)
        {
            if (int.TryParse(Reply3Destination.Text, out int destination) && float.TryParse(Reply3Suave.Text, out float suave) && destination < maxLines && destination >= 0)
            {
                if (IsAGame.IsChecked == false)
                {
                    // Find the thing we're searching for
                    var answer = conTree.CurrentDialogue.Neighbors.Find(x => x.Destination == destination && x.Source == conTreeIndex);
                    if (answer == null)
                    {
                        var validReplies = conTree.CurrentDialogue.Neighbors.FindAll(x => x.Source == conTreeIndex);
                        if (validReplies.Count >= 3)
                        {
                            conTree.CurrentDialogue.Neighbors.Remove(validReplies[2]);
                        }
                        conTree.CurrentDialogue.Neighbors.Add(new Reply((uint)conTreeIndex, (uint)destination, Reply3Display.Text, Reply3Sub.Text, suave));
                    }
                    else
                    {
                        answer.Source = (uint)conTreeIndex;
                        answer.Destination = (uint)destination;
                        answer.DisplayText = Reply3Display.Text;
                        answer.SubtitleText = Reply3Sub.Text;
                        answer.SuavePoints = suave;
                    }
                }
                else
                {
                    if (!conTree.CurrentGame.Replies.ContainsKey(GameLine.TranslateStringToFlags(Reply3Flag.Text)))
                    {
                        if (conTree.CurrentGame.Replies.Count >= 3)
                        {
                            conTree.CurrentGame.Replies.Remove(conTree.CurrentGame.Replies.Keys.ElementAt(2));
                        }
                        conTree.CurrentGame.Replies.Add(GameLine.TranslateStringToFlags(Reply3Flag.Text), new Reply((uint)conTreeIndex, (uint)destination, "", "", suave));
                    }
                    else
                    {
                        conTree.CurrentGame.Replies[GameLine.TranslateStringToFlags(Reply3Flag.Text)].Source = (uint)conTreeIndex;
                        conTree.CurrentGame.Replies[GameLine.TranslateStringToFlags(Reply3Flag.Text)].Destination = (uint)destination;
                        conTree.CurrentGame.Replies[GameLine.TranslateStringToFlags(Reply3Flag.Text)].SuavePoints = suave;
                    }
                }
                Reply3Button.IsEnabled = false;
                SaveChanges();
            }
        }

        #endregion

        #region Helper Functions

        /// <summary>
        /// Looks the id up in both lists and binds whichever holds it, switching the checkbox and
        /// field set to that kind. CheckBox_Checked and CheckBox_Unchecked convert only when the
        /// opposite list holds conTreeIndex, and the entry was just found in the list that matches
        /// the mode set here, so they find nothing to convert.
        /// </summary>
        void SetDataContext(int i)
        {
            var line = conTree.Dialogue.Find(x => x.Id == i);
            var game = conTree.Games.Find(x => x.Id == i);
            if (line == null)
            {
                currentLine = game;
                conTree.CurrentGame = game;
                DataContext = currentLine;
                IsAGame.IsChecked = true;
                GameMode();
            }
            if (game == null)
            {
                currentLine = line;
                conTree.CurrentDialogue = line;
                DataContext = currentLine;
                IsAGame.IsChecked = false;
                DialogueMode();
            }
        }

        /// <summary>
        /// Appends a blank entry of the kind the checkbox selects and returns it by a fresh lookup.
        /// It does not check for an existing id; every caller checks FindItem first.
        /// </summary>
        Line AddBlank(int i)
        {
            if (IsAGame.IsChecked == false)
            {
                conTree.Dialogue.Add(new DialogueLine((uint)i, "", "", false));
                conTree.Dialogue.Find(x => x.Id == i).Background = "";
                conTree.Dialogue.Find(x => x.Id == i).SoundEffect = "";
                return conTree.Dialogue.Find(x => x.Id == i);
            }
            else
            {
                conTree.Games.Add(new GameLine((uint)i, "", false));
                return conTree.Games.Find(x => x.Id == i);
            }
        }

        /// <summary>
        /// Dialogue lines take priority over game lines with the same id; returns null when neither
        /// list holds the id.
        /// </summary>
        Line FindItem(int i)
        {
            return conTree.Dialogue.Find(x => x.Id == i) == null ? conTree.Games.Find(x => x.Id == i) : conTree.Dialogue.Find(x => x.Id == i);
        }

        /// <summary>
        /// Clears every slot and field, then refills them from the current entry, so slots without
        /// a reply end up empty. It relies on conTree.CurrentGame or CurrentDialogue already
        /// matching the checkbox state.
        /// </summary>
        void FindReplies()
        {
            Reply1Destination.Text = "";
            Reply1Display.Text = "";
            Reply1Sub.Text = "";
            Reply1Flag.Text = "";
            Reply1Suave.Text = "";

            Reply2Destination.Text = "";
            Reply2Display.Text = "";
            Reply2Sub.Text = "";
            Reply2Flag.Text = "";
            Reply2Suave.Text = "";

            Reply3Destination.Text = "";
            Reply3Display.Text = "";
            Reply3Sub.Text = "";
            Reply3Flag.Text = "";
            Reply3Suave.Text = "";

            Hiragana.Text = "";
            BackgroundName.Text = "";
            SoundEffectName.Text = "";
            JumpPattern.Text = "";
            SpriteChangeDropdown.SelectedIndex = -1;
            EmoteChangeDropdown.SelectedIndex = -1;

            if (IsAGame.IsChecked == true)
            {
                // Find current 
                Hiragana.Text = conTree.CurrentGame.FullWord;
                JumpPattern.Text = conTree.CurrentGame.JumpPattern;
                IsTimed.IsChecked = conTree.CurrentGame.IsTimed;

                // ElementAt walks the dictionary in its enumeration order, the same order the
                // Reply and game-branch handlers index by, so slot n always maps to the same
                // entry.
                var tempReplies = conTree.CurrentGame.Replies;
                if (tempReplies.Count > 0)
                {
                    Reply1Destination.Text = tempReplies.ElementAt(0).Value.Destination.ToString();
                    // The flag key is shown as three binary digits, least significant first,
                    // through ConvertNumber.
                    Reply1Flag.Text = ConvertNumber((int)tempReplies.ElementAt(0).Key);
                    Reply1Suave.Text = tempReplies.ElementAt(0).Value.SuavePoints.ToString();
                }

                if (tempReplies.Count > 1)
                {
                    Reply2Destination.Text = tempReplies.ElementAt(1).Value.Destination.ToString();
                    Reply2Flag.Text = ConvertNumber((int)tempReplies.ElementAt(1).Key);
                    Reply2Suave.Text = tempReplies.ElementAt(1).Value.SuavePoints.ToString();
                }

                if (tempReplies.Count > 2)
                {
                    Reply3Destination.Text = tempReplies.ElementAt(2).Value.Destination.ToString();
                    Reply3Flag.Text = ConvertNumber((int)tempReplies.ElementAt(2).Key);
                    Reply3Suave.Text = tempReplies.ElementAt(2).Value.SuavePoints.ToString();
                }
            }
            else
            {
                IsTimed.IsChecked = conTree.CurrentDialogue.IsTimed;
                // Find current 
                BackgroundName.Text = conTree.CurrentDialogue.Background;
                SoundEffectName.Text = conTree.CurrentDialogue.SoundEffect;

                // Uses the same Source filter as the Reply handlers, so slot positions agree
                // between loading and saving.
                var tempReplies = conTree.CurrentDialogue.Neighbors.FindAll(x => x.Source == conTreeIndex);
                if (tempReplies.Count > 0)
                {
                    Reply1Destination.Text = tempReplies[0].Destination.ToString();
                    Reply1Display.Text = tempReplies[0].DisplayText;
                    Reply1Sub.Text = tempReplies[0].SubtitleText;
                    Reply1Suave.Text = tempReplies[0].SuavePoints.ToString();
                }

                if (tempReplies.Count > 1)
                {
                    Reply2Destination.Text = tempReplies[1].Destination.ToString();
                    Reply2Display.Text = tempReplies[1].DisplayText;
                    Reply2Sub.Text = tempReplies[1].SubtitleText;
                    Reply2Suave.Text = tempReplies[1].SuavePoints.ToString();
                }

                if (tempReplies.Count > 2)
                {
                    Reply3Destination.Text = tempReplies[2].Destination.ToString();
                    Reply3Display.Text = tempReplies[2].DisplayText;
                    Reply3Sub.Text = tempReplies[2].SubtitleText;
                    Reply3Suave.Text = tempReplies[2].SuavePoints.ToString();
                }
            }

            // Disabled last, after all the text assignments, so freshly loaded values do not count
            // as unsaved edits.
            Reply1Button.IsEnabled = false;
            Reply2Button.IsEnabled = false;
            Reply3Button.IsEnabled = false;
        }

        /// <summary>
        /// Called after almost every edit, so it acts as an autosave. With an empty name, or an
        /// existing read-only "&lt;name&gt;.json", it warns, writes nothing and returns false, and
        /// the edits stay only in memory. Otherwise it overwrites the file with the whole tree;
        /// other I/O errors propagate as exceptions.
        /// </summary>
        public bool SaveChanges()
        {
            if(FileName.Text == string.Empty)
            {
                MessageBox.Show($"Hey dingus, pick a file name so you don't lose your progress!");
                return false;
            }

            FileInfo fileInfo = new FileInfo(FileName.Text + ".json");
            if (File.Exists(FileName.Text + ".json") && fileInfo.IsReadOnly)
            {
                MessageBox.Show($"Hey dingus, that file is read only! Pick a different name or change the properties!");
                return false;
            }

            File.WriteAllText(FileName.Text + ".json", JsonConvert.SerializeObject(conTree));
            return true;
        }

        #endregion

        #region Save Load

        /// <summary>
        /// SaveChanges shows its own warnings, so the success message appears only when it returns
        /// true.
        /// </summary>
        private void WriteOut(object sender, RoutedEventArgs e)
        {
            if(SaveChanges())
            {
                MessageBox.Show($"Successfully overwrote old file.");
            }
        }

        /// <summary>
        /// Loads "&lt;name&gt;.json" and replaces the whole tree. An empty name, a missing file or
        /// empty contents each show a message and leave the current tree untouched.
        /// </summary>
        private void ReadIn(object sender, RoutedEventArgs e)
        {
            if (FileName.Text == string.Empty)
            {
                MessageBox.Show($"I need a real file name to work with here.");
                return;
            }
            if (!File.Exists(FileName.Text + ".json"))
            {
                MessageBox.Show($"Wow, alright, that's not a real file.");
                return;
            }
            var x = File.ReadAllText(FileName.Text + ".json");
            if (!string.IsNullOrEmpty(x))
            {
                conTree = JsonConvert.DeserializeObject<ConversationTree>(x);
                // The editor starts at id 0, so a loaded tree without that id gets a blank
                // dialogue line inserted at the front.
                if (FindItem(0) == null)
                {
                    conTree.Dialogue.Insert(0, new DialogueLine(0u, "", "", false));
                    conTree.Dialogue[0].Background = "";
                    conTree.Dialogue[0].SoundEffect = "";
                }
                conTree.CurrentId = 0;
                // conTreeIndex is reset before SetDataContext because FindReplies filters dialogue
                // replies by it.
                conTreeIndex = 0;
                SetDataContext(0);
                FindReplies();
                DataContext = currentLine;
                MessageBox.Show($"Successfully loaded in the information we need!");
            }
            else
            {
                MessageBox.Show($"We had trouble reading in that one. It looks like it's empty?");
            }
        }
        
        #endregion

        #region A-GAME

        /// <summary>
        /// Enables the dialogue-only fields and disables the flag boxes, the word box and the jump
        /// pattern, which only game lines use.
        /// </summary>
        private void DialogueMode()
        {
            Speaker.IsEnabled = true;
            Display.IsEnabled = true;
            Subtitle.IsEnabled = true;

            Reply1Display.IsEnabled = true;
            Reply1Sub.IsEnabled = true;
            Reply1Flag.IsEnabled = false;

            Reply2Display.IsEnabled = true;
            Reply2Sub.IsEnabled = true;
            Reply2Flag.IsEnabled = false;

            Reply3Display.IsEnabled = true;
            Reply3Sub.IsEnabled = true;
            Reply3Flag.IsEnabled = false;

            BackgroundName.IsEnabled = true;
            SoundEffectName.IsEnabled = true;
            SpriteChangeDropdown.IsEnabled = true;
            EmoteChangeDropdown.IsEnabled = true;

            Hiragana.IsEnabled = false;
            JumpPattern.IsEnabled = false;
        }

        /// <summary>
        /// Mirror of DialogueMode: only the flag, word and jump pattern fields stay editable.
        /// </summary>
        private void GameMode()
        {
            Speaker.IsEnabled = false;
            Display.IsEnabled = false;
            Subtitle.IsEnabled = false;

            Reply1Display.IsEnabled = false;
            Reply1Sub.IsEnabled = false;
            Reply1Flag.IsEnabled = true;

            Reply2Display.IsEnabled = false;
            Reply2Sub.IsEnabled = false;
            Reply2Flag.IsEnabled = true;

            Reply3Display.IsEnabled = false;
            Reply3Sub.IsEnabled = false;
            Reply3Flag.IsEnabled = true;

            BackgroundName.IsEnabled = false;
            SoundEffectName.IsEnabled = false;
            SpriteChangeDropdown.IsEnabled = false;
            EmoteChangeDropdown.IsEnabled = false;

            Hiragana.IsEnabled = true;
            JumpPattern.IsEnabled = true;
        }

        /// <summary>
        /// Turns the current dialogue line into a blank game line with the same id, discarding its
        /// text, replies and sprite settings. Remove(null) returns false, so nothing happens when
        /// no dialogue line holds this id. The change reaches disk only on the next save.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if(conTree.Dialogue.Remove(conTree.Dialogue.Find(x => x.Id == conTreeIndex)))
            {
                conTree.Games.Add(new GameLine((uint)conTreeIndex, "", false));
                conTree.CurrentGame = conTree.Games.Find(x => x.Id == conTreeIndex);
                currentLine = conTree.CurrentGame;
                DataContext = currentLine;
                GameMode();
                FindReplies();
            }
        }

        /// <summary>
        /// Reverse of CheckBox_Checked: replaces the current game line with a blank dialogue line
        /// of the same id, discarding its word, pattern and replies.
        /// </summary>
        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            if (conTree.Games.Remove(conTree.Games.Find(x => x.Id == conTreeIndex)))
            {
                conTree.Dialogue.Add(new DialogueLine((uint)conTreeIndex, "", "", false));
                conTree.CurrentDialogue = conTree.Dialogue.Find(x => x.Id == conTreeIndex);
                conTree.CurrentDialogue.Background = "";
                conTree.CurrentDialogue.SoundEffect = "";
                currentLine = conTree.CurrentDialogue;
                DataContext = currentLine;
                DialogueMode();
                FindReplies();
            }
        }

        #endregion

        #region Deleters

        /// <summary>
        /// Deletes the reply shown in slot 1, matched by destination. In dialogue mode the match
        /// ignores Source, so the first reply in the list with that destination goes. The slot is
        /// cleared and the tree saved even when the destination box did not parse.
        /// </summary>
        private void Delete1(object sender, RoutedEventArgs e)
        {
            if (int.TryParse(Reply1Destination.Text, out int destination) && destination < maxLines && destination >= 0)
            {
                if (IsAGame.IsChecked == false)
                {
                    // Find the thing we're searching for
                    var answer = conTree.CurrentDialogue.Neighbors.Find(x => x.Destination == destination);
                    if (answer != null)
                    {
                        conTree.CurrentDialogue.Neighbors.Remove(answer);
                    }
                }
                else
                {
                    // The loop breaks straight after Remove because changing a Dictionary while
                    // enumerating it makes the next MoveNext throw.
                    foreach(var temp in conTree.CurrentGame.Replies)
                    {
                        if (temp.Value.Destination == destination)
                        {
                            conTree.CurrentGame.Replies.Remove(temp.Key);
                            break;
                        }
                    }
                }
            }
            SaveChanges();
            Reply1Button.IsEnabled = false;
            Reply1Destination.Text = "";
            Reply1Display.Text = "";
            Reply1Sub.Text = "";
            Reply1Flag.Text = "";
            Reply1Suave.Text = "";
        }

        /// <summary>
        /// Same as Delete1 for the second slot.
        /// </summary>
        private void Delete2(object sender, RoutedEventArgs e)
        {
            if (int.TryParse(Reply2Destination.Text, out int destination) && destination < maxLines && destination >= 0)
            {
                if (IsAGame.IsChecked == false)
                {
                    // Find the thing we're searching for
                    var answer = conTree.CurrentDialogue.Neighbors.Find(x => x.Destination == destination);
                    if (answer != null)
                    {
                        conTree.CurrentDialogue.Neighbors.Remove(answer);
                    }
                }
                else
                {
                    foreach (var temp in conTree.CurrentGame.Replies)
                    {
                        if (temp.Value.Destination == destination)
                        {
                            conTree.CurrentGame.Replies.Remove(temp.Key);
                            break;
                        }
                    }
                }
            }
            SaveChanges();
            Reply2Button.IsEnabled = false;
            Reply2Destination.Text = "";
            Reply2Display.Text = "";
            Reply2Sub.Text = "";
            Reply2Flag.Text = "";
            Reply2Suave.Text = "";
        }

        /// <summary>
        /// Same as Delete1 for the third slot.
        /// </summary>
        private void Delete3(object sender, RoutedEventArgs e)
        {
            if (int.TryParse(Reply3Destination.Text, out int destination) && destination < maxLines && destination >= 0)
            {
                if (IsAGame.IsChecked == false)
                {
                    // Find the thing we're searching for
                    var answer = conTree.CurrentDialogue.Neighbors.Find(x => x.Destination == destination);
                    if (answer != null)
                    {
                        conTree.CurrentDialogue.Neighbors.Remove(answer);
                    }
                }
                else
                {
                    foreach (var temp in conTree.CurrentGame.Replies)
                    {
                        if (temp.Value.Destination == destination)
                        {
                            conTree.CurrentGame.Replies.Remove(temp.Key);
                            break;
                        }
                    }
                }
            }
            SaveChanges();
            Reply3Button.IsEnabled = false;
            Reply3Destination.Text = "";
            Reply3Display.Text = "";
            Reply3Sub.Text = "";
            Reply3Flag.Text = "";
            Reply3Suave.Text = "";
        }

        /// <summary>
        /// Writes the lowest three bits of value, least significant first: 6 gives "011", 1 gives
        /// "100", and 9 also gives "100" because higher bits are dropped.
        /// </summary>
        string ConvertNumber(int value)
        {
            string word = "";
            for (int i = 0; i < 3; i++)
            {
                word += (value % 2).ToString();
                value /= 2; // this is for convert the quotient
            }
            return word;
        }

        #endregion

        #region ButtonChangeCheck

        /// <summary>
        /// Any text change in slot 1 marks it as having unsaved edits by enabling its save button.
        /// </summary>
        private void Reply1Changed(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            Reply1Button.IsEnabled = true;
        }

        private void Reply2Changed(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            Reply2Button.IsEnabled = true;
        }

        private void Reply3Changed(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            Reply3Button.IsEnabled = true;
        }

        #endregion

        /// <summary>
        /// Removes every entry with an id from conTreeIndex + 1 through maxLines inclusive from
        /// both lists; at index 10 that is ids 11 to 2000. Remove(null) returns false for missing
        /// ids, so gaps are harmless. The slots are not refreshed, and the current entry stays
        /// bound.
        /// </summary>
        private void DeleteAllAfter(object sender, RoutedEventArgs e)
        {
            for(uint i = (uint)(conTreeIndex + 1); i <= maxLines; ++i)
            {
                conTree.Dialogue.Remove(conTree.Dialogue.Find(x => x.Id == i));
                conTree.Games.Remove(conTree.Games.Find(x => x.Id == i));
            }
            SaveChanges();
        }

        private void SpriteSelectorChange(object sender, SelectionChangedEventArgs e)
        {
            if (SpriteChangeDropdown.SelectedIndex == -1 || conTree.CurrentDialogue == null)
            {
                return;
            }

            var x = SpriteChangeDropdown.SelectedValue.ToString();
            // ToString on a ComboBoxItem yields its type name, a colon and its content, so the
            // prefix is stripped to leave the item's text.
            x = x.Replace("System.Windows.Controls.ComboBoxItem: ", "");
            
            // Shows the emote stored for the chosen sprite by picking the first emote item whose
            // text contains it; a sprite with no stored emote clears the emote selection.
            if (conTree.CurrentDialogue != null && conTree.CurrentDialogue.Sprite.ContainsKey(x))
            {
                foreach (var temp in EmoteChangeDropdown.Items)
                {
                    if (temp.ToString().Contains(conTree.CurrentDialogue.Sprite[x]))
                    {
                        EmoteChangeDropdown.SelectedItem = temp;
                        break;
                    }
                }
            }
            else
            {
                EmoteChangeDropdown.SelectedIndex = -1;
            }

        }

        /// <summary>
        /// Records the chosen emote for the chosen sprite on the current dialogue line. With no
        /// sprite chosen the emote selection is cleared and nothing is stored.
        /// </summary>
        private void EmoteSelectorChange(object sender, SelectionChangedEventArgs e)
        {
            if (SpriteChangeDropdown.SelectedIndex == -1 || conTree.CurrentDialogue == null)
            {
                EmoteChangeDropdown.SelectedIndex = -1;
                return;
            }

            if (EmoteChangeDropdown.SelectedIndex == -1)
                return;

            var x = SpriteChangeDropdown.SelectedValue.ToString();
            x = x.Replace("System.Windows.Controls.ComboBoxItem: ", "");
            var y = EmoteChangeDropdown.SelectedValue.ToString();
            y = y.Replace("System.Windows.Controls.ComboBoxItem: ", "");

            if (conTree.CurrentDialogue.Sprite.ContainsKey(x))
            {
                // "No Change" removes the sprite's entry and clears both dropdowns; for a sprite
                // without an entry it adds nothing.
                if(y.Equals("No Change"))
                {
                    conTree.CurrentDialogue.Sprite.Remove(x);
                    SpriteChangeDropdown.SelectedIndex = -1;
                    EmoteChangeDropdown.SelectedIndex = -1;
                }
                else
                {
                    conTree.CurrentDialogue.Sprite[x] = y;
                }
            }
            else
            {
                if(!y.Equals("No Change"))
                {
                    conTree.CurrentDialogue.Sprite.Add(x, y);
                }
            }
            SaveChanges();
        }

        /// <summary>
        /// Writes a readable dump to "&lt;name&gt;.txt" under the same name and read-only checks as
        /// SaveChanges. Every write appends, so an existing file is deleted first. Ids 0 to
        /// maxLines - 1 are visited in order and ids with no entry are skipped.
        /// </summary>
        private void PrintOutLines(object sender, RoutedEventArgs e)
        {
            if (FileName.Text == string.Empty)
            {
                MessageBox.Show($"Hey dingus, pick a file name so you don't lose your progress!");
                return;
            }

            FileInfo fileInfo = new FileInfo(FileName.Text + ".txt");
            if (File.Exists(FileName.Text + ".txt") && fileInfo.IsReadOnly)
            {
                MessageBox.Show($"Hey dingus, that file is read only! Pick a different name or change the properties!");
                return;
            }

            if (File.Exists(FileName.Text + ".txt"))
            {
                File.Delete(FileName.Text + ".txt");
            }

            for (int i = 0; i < maxLines; ++i)
            {
                var temp = FindItem(i);
                if (temp is DialogueLine)
                {
                    var dialogueTemp = (DialogueLine)FindItem(i);
                    var speakerName = dialogueTemp.Speaker;
                    // An empty speaker prints as "Narrator". A dialogue line with id 3, empty
                    // speaker, text "Hi" and one reply to 4 saying "Yes" prints as "3 Narrator:
                    // Hi(4: Yes, Default: " followed by its DefaultNext and ")".
                    if (string.IsNullOrEmpty(speakerName))
                    {
                        speakerName = "Narrator";
                    }
                    File.AppendAllText(FileName.Text + ".txt", (dialogueTemp.Id.ToString() + " " + speakerName + ": " + dialogueTemp.DisplayText));
                    File.AppendAllText(FileName.Text + ".txt", "(");
                    // Prints every reply in the list, not just those whose Source is this line.
                    foreach (var answer in dialogueTemp.Neighbors)
                    {
                        File.AppendAllText(FileName.Text + ".txt", answer.Destination.ToString() + ": " + answer.DisplayText + ", ");
                    }
                    File.AppendAllText(FileName.Text + ".txt", "Default: " + dialogueTemp.DefaultNext + ")" + Environment.NewLine);
                }
                else if (temp is GameLine)
                {
                    var gameTemp = (GameLine)FindItem(i);
                    // Game lines print their word without an id, followed by each flag key as
                    // three binary digits and its destination.
                    File.AppendAllText(FileName.Text + ".txt", gameTemp.FullWord + " - ");
                    File.AppendAllText(FileName.Text + ".txt", "(");
                    foreach (var answer in gameTemp.Replies)
                    {
                        File.AppendAllText(FileName.Text + ".txt", ConvertNumber((int)answer.Key) + " : " + answer.Value.Destination + ", ");
                    }
                    File.AppendAllText(FileName.Text + ".txt", "Default: " + gameTemp.DefaultNext + ")" + Environment.NewLine);
                }
            }
        }
    }
}
