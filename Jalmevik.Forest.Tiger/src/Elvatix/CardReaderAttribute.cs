// Names a card reader model by its short key.
using System;

namespace Elvatix
{
    [AttributeUsage(AttributeTargets.Class)]
    public class CardReaderAttribute : Attribute
    {
        public string Name { get; private set; }

        public CardReaderAttribute(string as_name)
        {
            Name = as_name;
        }
    }
}
