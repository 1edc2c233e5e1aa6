/*
 * Base for the model items, adding a numeric Id and a selection flag that announces its changes.
 */
using Druid.Core;
using GalaSoft.MvvmLight.Messaging;

namespace AccountsAdminDataService.Model
{
    public abstract class ModelItemBase : ObjectBase
    {
        private uint _id;
        private bool _isSelected;

     
        public uint Id  {get { return _id; } set { _id = value; }}

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                // A message goes out only when Set returns true, so assigning the value the flag
                // already holds sends nothing.
                if (Set(() => this.IsSelected, ref _isSelected, value))
                     Messenger.Default.Send(new NotificationMessage(this, "IsSelected"));
            }
        }

        /// <summary>
        /// Derived types override this to return true; CompanyItem does so.
        /// </summary>
        public virtual bool PersistsSelection { get { return false; } }

       
    }
}
