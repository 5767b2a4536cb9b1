/*
 * Holds one property handler's dialog line for one option: whether the line is shown and any
 * explanation text.
 */
using LifeInCalradia_Housing.Handlers;
using TaleWorlds.Localization;

namespace LifeInCalradia_Housing.Dialogs
{
    public class PropertyDialogsExplanation
    {
        public PropertyHandler PropertyHandler;

        public bool IsLineDisplay = true;

        public TextObject Explanation = TextObject.Empty;

        public PropertyDialogsExplanation(PropertyHandler propertyHandler)
        {
            PropertyHandler = propertyHandler;
        }
    }
}
