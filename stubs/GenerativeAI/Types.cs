// Stand-in for the Gemini client's response types: only the members the editor window reads.
using System.Collections.Generic;

namespace GenerativeAI.Types
{
    public class GenerateContentResponse
    {
        public Candidate[] Candidates { get; set; }
        public PromptFeedback PromptFeedback { get; set; }
    }

    public class Candidate
    {
        public Content Content { get; set; }
    }

    public class Content
    {
        public List<Part> Parts { get; set; }
    }

    public class Part
    {
        public string Text { get; set; }
    }

    public class PromptFeedback
    {
        public string BlockReason { get; set; }
    }
}
