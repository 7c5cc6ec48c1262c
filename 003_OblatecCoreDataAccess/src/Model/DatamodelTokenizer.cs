using System;
using System.Collections.Generic;

namespace Oblatec.Core.DataAccess.Model
{
    public class DatamodelTokenizer
    {
        /// <summary>
        /// Parse state persists across characters, so an unclosed bracket simply swallows the rest
        /// of the text.
        /// </summary>
        bool isInBrackets;
        bool isInComment;
        Token currentToken;
        List<Token> currentLine;
        public List<List<Token>> TokenLines { get; set; }
        public DatamodelTokenizer(string text)
        {
            TokenLines = new List<List<Token>>();
            foreach (var c in text)
            {
                //End bracket
                if (c == ']')
                {
                    // Inside brackets every character is added to the current token, including
                    // whitespace, '#' and newlines, so a bracketed value may span lines. The
                    // brackets themselves are dropped.
                    if (!isInBrackets)
                        throw new Exception("End bracket without start bracket");
                    isInBrackets = false;
                }
                //We are in a bracket so just add the char
                else if (isInBrackets)
                    AddChar(c);
                //Comments ignore everything
                else if (c == '#')
                    isInComment = true;
                //End of the line
                else if (c == '\n' || c == '\r')
                    FinishLine();
                //In a comment the character is dropped
                else if (isInComment)
                    continue;
                //in a whitespace, only makes sense as a new token if its outside brackets
                else if (char.IsWhiteSpace(c))
                     FinishToken();
                //This is the startbracket
                else if (c == '[')
                    isInBrackets = true;
                else AddChar(c);
            }
        }

        void AddChar(char c)
        {
            if (currentLine == null)
            {
                currentLine = new List<Token>();
                TokenLines.Add(currentLine);
            }
            if (currentToken == null)
            {
                currentToken = new Token();
                currentLine.Add(currentToken);
            }

            currentToken.Text += c;
            // Once "//" is found, the token is removed from the line. The characters that follow
            // are dropped until the line ends.
            if (currentToken.Text.StartsWith("//"))
            {
                isInComment = true;
                currentLine.Remove(currentToken);
            }
        }

        void FinishLine()
        { 
            currentToken = null;
            // An empty line is kept, so consecutive newlines, such as \r\n, do not create extra
            // token lines.
            if(currentLine != null && currentLine.Count > 0)
                 currentLine = null;
    
            isInComment = false;
        }
        void FinishToken()
        { 
            currentToken = null; 
        }

        public class Token
        {
            public string Text { get; set; } = "";
        }

    }
}
