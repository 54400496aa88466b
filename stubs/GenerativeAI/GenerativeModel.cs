// Stand-in for the Gemini client that the editor window (F6) calls. The Gemini service can't be
// reached here, so no model answers: the reply's text is made from the prompt itself, its last
// non-empty line, so the editor's display path runs on text that depends on what was asked.
using GenerativeAI.Types;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace GenerativeAI
{
    public class GenerativeModel
    {
        // The key and the model name are taken as the real client takes them; with no service
        // to send them to, they are not used.
        public GenerativeModel(string apiKey, string modelName)
        {
        }

        public Task<GenerateContentResponse> GenerateContentAsync(string prompt)
        {
            string lastLine = (prompt ?? "")
                .Split(new[] { "\r\n", "\n" }, StringSplitOptions.None)
                .LastOrDefault(line => line.Trim().Length > 0);

            var response = new GenerateContentResponse();
            if (lastLine == null)
            {
                response.PromptFeedback = new PromptFeedback { BlockReason = "EMPTY_PROMPT" };
                return Task.FromResult(response);
            }

            response.Candidates = new[]
            {
                new Candidate
                {
                    Content = new Content { Parts = new List<Part> { new Part { Text = lastLine.Trim() } } }
                }
            };
            return Task.FromResult(response);
        }
    }
}
