/*
 * Collects chat messages from parser events into Messages, with Setup subscribing the two chat
 * handlers and TearDown removing them. Server messages are stored with the first flag true. Player
 * messages are stored with that flag false and the second flag set when the message was not sent
 * to all chat.
 */
using System.Collections.Generic;
using DemoInfo;
using Serilog;
using SourceUtils.Demo.Data;

namespace SourceUtils.Demo.Analyzers;

public class ChatExtractor : GenericDemoAnalyzer
{
    public override void Setup()
    {
        Parser.SayText += Parser_SayText;
        Parser.SayText2 += Parser_SayText2;
    }
    public override void TearDown()
    {
        Parser.SayText -= Parser_SayText;
        Parser.SayText2 -= Parser_SayText2;
    }

    private void Parser_SayText(object? sender, SayTextEventArgs e)
    {
        Logger.Debug("Incoming server chat message {Text}", e.Text);
        Messages.Add(new ChatMessage(true, false, e.Text));
    }

    private void Parser_SayText2(object? sender, SayText2EventArgs e)
    {
        Logger.Debug("Incoming player chat message {Text} from {Name}", e.Text, e.Sender.Name);
        Messages.Add(new ChatMessage(false, !e.IsChatAll, e.Text));
    }

    public List<ChatMessage> Messages { get; } = new();
}
