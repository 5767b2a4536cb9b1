/*
 * Holds one item's image and its list of key/value rows for a side-by-side comparison; the row
 * list is stored as given, so the container can recolour those same row objects.
 */
using TaleWorlds.Core;
using TaleWorlds.Library;

namespace LifeInCalradia_Housing.ViewModels.InfoVMs
{
    public class ItemComparisonVM : ViewModel
    {
        [DataSourceProperty]
        public ImageIdentifierVM ImageIdentifier
        {
            get => _imageIdentifier;
            set
            {
                if (value != _imageIdentifier)
                {
                    _imageIdentifier = value;
                    OnPropertyChangedWithValue(value, "ImageIdentifier");
                }
            }
        }

        private MBBindingList<KeyValueVM> _infoList = new();
        [DataSourceProperty]
        public MBBindingList<KeyValueVM> InfoList
        {
            get => _infoList;
            set
            {
                if (value != _infoList)
                {
                    _infoList = value;
                    OnPropertyChangedWithValue(value, "InfoList");
                }
            }
        }

        /// <summary>
        /// Starts as an empty item-type identifier, and the constructor replaces it with one built
        /// from the item.
        /// </summary>
        private ImageIdentifierVM _imageIdentifier = new(ImageIdentifierType.Item);
        public ItemComparisonVM(ItemObject itemObject, MBBindingList<KeyValueVM> keyValueVMs)
        {
            ImageIdentifier = new ImageIdentifierVM(itemObject, "");
            InfoList = keyValueVMs;
        }
    }
}
