using Newtonsoft.Json;
using System.IO;
using Xunit;
using static ConversationTree;

namespace DialogueWriter.Tests
{
    /// <summary>
    /// Plays trees built the way MainWindow builds them, as the game plays them.
    /// </summary>
    public class ConversationTreeTests
    {
        /// <summary>
        /// Dialogue lines 0, 2, 3 and 5 and game line 1. Line 0 replies to 2, line 3's Default Next is 5.
        /// </summary>
        static ConversationTree BuildTree()
        {
            var tree = new ConversationTree();
            // The ids 0, 2, 3 and 5 leave id 1 for the game line and id 4 unused, so Respond()
            // passes through a game line and DefaultNext can skip an id.
            foreach (uint id in new uint[] { 0, 2, 3, 5 })
            {
                var line = new DialogueLine(id, "Line " + id, "", false);
                line.Background = "";
                line.SoundEffect = "";
                tree.Dialogue.Add(line);
            }
            tree.Dialogue[0].Speaker = "Mika";
            tree.Dialogue[0].Sprite.Add("Left", "Happy");
            tree.Dialogue[0].Neighbors.Add(new Reply(0, 2, "Go on", "", 1.5f));
            // This looks the line up by Id rather than by index, because index 2 holds id 3.
            tree.Dialogue.Find(x => x.Id == 3).DefaultNext = 5;

            var game = new GameLine(1, "", false);
            game.FullWord = "あう";
            game.JumpPattern = "110";
            game.Replies.Add(GameLine.TranslateStringToFlags("110"), new Reply(1, 3, "", "", 2f));
            game.Replies.Add(GameLine.TranslateStringToFlags("000"), new Reply(1, 5, "", "", 0f));
            tree.Games.Add(game);
            return tree;
        }

        [Fact]
        public void SavedTreeLoadsAtLineZeroWithItsLines()
        {
            string file = Path.GetTempFileName();
            // Deserialize takes a path, so the tree goes through a temporary file.
            File.WriteAllText(file, JsonConvert.SerializeObject(BuildTree()));
            var tree = ConversationTree.Deserialize(file);
            // The file is deleted right after loading and before the asserts, so a failing
            // assertion does not leave it behind.
            File.Delete(file);

            Assert.Equal(0u, tree.CurrentId);
            Assert.Equal(0u, tree.CurrentDialogue.Id);
            Assert.Equal("Line 0", tree.CurrentDialogue.DisplayText);
            Assert.Equal("Mika", tree.CurrentDialogue.Speaker);
            Assert.Equal("Happy", tree.CurrentDialogue.Sprite["Left"]);
            var reply = Assert.Single(tree.CurrentDialogue.Neighbors);
            Assert.Equal((2u, "Go on", 1.5f), (reply.Destination, reply.DisplayText, reply.SuavePoints));
            Assert.Equal(5u, tree.Dialogue.Find(x => x.Id == 3).DefaultNext);

            var game = Assert.Single(tree.Games);
            Assert.Equal("あう", game.FullWord);
            // These lookups work only if translating the same string again gives an equal
            // dictionary key.
            Assert.Equal(3u, game.Replies[GameLine.TranslateStringToFlags("110")].Destination);
            Assert.Equal(5u, game.Replies[GameLine.TranslateStringToFlags("000")].Destination);
        }

        [Fact]
        public void RespondFollowsDefaultNextThroughAGameLine()
        {
            var tree = BuildTree();
            // LoadLine sets the starting position before any Respond call.
            tree.LoadLine(0);

            tree.Respond();
            Assert.Null(tree.CurrentDialogue);
            Assert.Equal(1u, tree.CurrentGame.Id);

            tree.Respond();
            Assert.Null(tree.CurrentGame);
            Assert.Equal(2u, tree.CurrentDialogue.Id);
        }

        [Fact]
        public void RespondToAReplyGoesToItsDestination()
        {
            var tree = BuildTree();
            tree.LoadLine(0);

            // Respond with a reply returns the new id, which is the reply's destination.
            Assert.Equal(2u, tree.Respond(tree.CurrentDialogue.Neighbors[0]));
            Assert.Equal(2u, tree.CurrentDialogue.Id);
            // A null reply leaves the position unchanged and returns the current id.
            Assert.Equal(2u, tree.Respond(null));
            Assert.Equal(2u, tree.CurrentDialogue.Id);
        }

        [Fact]
        public void WordGameAnswerPicksTheReplyOfItsPattern()
        {
            var game = BuildTree().Games[0];

            Assert.Equal(3u, game.InterpretPlatformingResults(GameLine.TranslateStringToFlags("110")).Destination);
            Assert.Null(game.InterpretPlatformingResults(GameLine.TranslateStringToFlags("011")));
        }

        [Fact]
        public void SetToLastInTreeWithNoGameLine()
        {
            // This tree has a single dialogue line and no game lines.
            var tree = new ConversationTree();
            tree.Dialogue.Add(new DialogueLine(0u, "", "", false));

            tree.SetToLastInTree();

            Assert.Same(tree.Dialogue[0], tree.CurrentDialogue);
            Assert.Null(tree.CurrentGame);
        }

        [Fact]
        public void CurrentIdFollowsLoadLineAndDefaultNext()
        {
            var tree = BuildTree();
            tree.LoadLine(0);
            tree.Respond(tree.CurrentDialogue.Neighbors[0]);

            tree.LoadLine(3);
            Assert.Equal(3u, tree.CurrentId);
            Assert.Equal(5u, tree.Respond());
            Assert.Equal(5u, tree.CurrentDialogue.Id);

            // Line 5 goes on to 6, where there is no line; with no current line, Respond() stays there.
            Assert.Equal(6u, tree.Respond());
            // A repeated Respond() at id 6 returns 6 again.
            Assert.Equal(6u, tree.Respond());
        }
    }
}
