/*
 * Holds the shared state of a rule bound to a source object of type T: identity, account, flags
 * and a computed validity result. Each property setter raises Changed, and the setters for ID,
 * AccountId and SourceObjectState also rerun _RefreshIsValid. That method rebuilds the list of
 * failing fields and sets IsValid, which raises Changed again. Because SourceObject starts null, a
 * rule stays invalid until SetSourceObject is called, and subclasses supply ToDto.
 */
namespace MeldaRix.Lorroro
{
    public abstract class RuleBase<T> : IRule where T : class, IADObject
    {

        #region Constructors and Destructor

        /// <summary>
        /// Generates a new GUID for the id but leaves AccountId and the source object unset, so the
        /// first validity check lists SourceObject and AccountID and IsValid starts false.
        /// </summary>
        protected RuleBase()
        {
            _id = System.Guid.NewGuid().ToString();
            _isactive = true;
            _hasBeenScheduled = false;
            _invalidFields = new System.Collections.Generic.List<string>(1);
            _RefreshIsValid();
        }

        /// <summary>
        /// Assigns fields directly rather than through setters, so no Changed events or extra
        /// refreshes run here; a blank name falls back to the id.
        /// </summary>
        protected RuleBase(string id, string accountid, string name, bool isActive, bool hasBeenScheduled )
        {
            _id = id;
            _acctid = accountid;
            _isactive = isActive;
            _hasBeenScheduled = hasBeenScheduled;
            _name = string.IsNullOrWhiteSpace(name) ? id : name;
            _invalidFields = new System.Collections.Generic.List<string>(1);
            _RefreshIsValid();
        }

        #endregion

        private bool _isValid;

        public bool IsValid
        {
            get { return _isValid; }
            protected set
            {
                _isValid = value;
                OnChanged(nameof(IsValid));
            }
        }

        /// <summary>
        /// InvalidFields hands out this list object itself, so readers see it cleared and refilled
        /// on each refresh.
        /// </summary>
        protected System.Collections.Generic.List<string> _invalidFields;
        public System.Collections.Generic.IEnumerable<string> InvalidFields
        {
            get { return _invalidFields; }
        }

        private bool _hasConflicts;
        public bool HasConflicts
        {
            get { return _hasConflicts; }
            set
            {
                _hasConflicts = value;
                OnChanged(nameof(HasConflicts));
            }
        }

        private string _id;
        public string ID
        {
            get { return _id; }
            private set
            {
                _id = value;
                OnChanged(nameof(ID));
                _RefreshIsValid();
            }
        }

        private string _name;
        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                OnChanged(nameof(Name));
            }
        }

        private string _acctid;
        public string AccountId
        {
            get { return _acctid; }
            set
            {
                _acctid = value;
                OnChanged(nameof(AccountId));
                _RefreshIsValid();
            }
        }

        /// <summary>
        /// Clears and refills the failing-field list on every call. For example, with ID "r1", a
        /// blank AccountId and a source object whose state is OK, the list becomes ["AccountID"]
        /// and IsValid is set to false.
        /// </summary>
        protected virtual void _RefreshIsValid()
        {
            if (_invalidFields == null)
            {
                _invalidFields = new System.Collections.Generic.List<string>(1);
            }
            else
            {
                _invalidFields.Clear();
            }

            if (string.IsNullOrWhiteSpace(ID))
                _invalidFields.Add(nameof(ID));
            // The state is checked only when an object is present, so a missing object reports
            // SourceObject alone.
            if (SourceObject == null)
                _invalidFields.Add(nameof(SourceObject));
            else if (SourceObjectState != RuleSourceObjectState.OK)
                _invalidFields.Add(nameof(SourceObjectState));

            if (string.IsNullOrWhiteSpace(AccountId))
                _invalidFields.Add("AccountID");

            // Assigned on every refresh, so a Changed event for IsValid fires even when the value
            // did not change.
            IsValid = _invalidFields.Count < 1;
        }

        private bool _isactive;
        public bool IsActive
        {
            get { return _isactive; }
            set
            {
                _isactive = value;
                OnChanged(nameof(IsActive));
            }
        }

        private bool _hasBeenScheduled;
        public bool HasBeenScheduled
        {
            get { return _hasBeenScheduled; }
            set
            {
                _hasBeenScheduled = value;
                OnChanged(nameof(HasBeenScheduled));
            }
        }
        private bool _canCreate;
        public bool CanCreate
        {
            get { return _canCreate; }
            set
            {
                _canCreate = value;
                OnChanged(nameof(CanCreate));
            }
        }
        private bool _canUpdate;
        public bool CanUpdate
        {
            get { return _canUpdate; }
            set
            {
                _canUpdate = value;
                OnChanged(nameof(CanUpdate));
            }
        }

        protected T _sourceObj;
        public IADObject SourceObject => _sourceObj;

        /// <summary>
        /// The object is stored before SourceObjectState is assigned because that setter triggers
        /// the validity refresh, which reads SourceObject. An object that is not a T leaves
        /// _sourceObj null with state InvalidType, so validation reports SourceObject rather than
        /// SourceObjectState.
        /// </summary>
        public virtual void SetSourceObject(IADObject obj, RuleSourceObjectState state = RuleSourceObjectState.OK)
        {
            if (obj == null)
            {
                _sourceObj = null;
                SourceObjectState = RuleSourceObjectState.NotSet;
                return;
            }
            _sourceObj = obj as T;
            SourceObjectState = _sourceObj == null ? RuleSourceObjectState.InvalidType : state;
        }
        private RuleSourceObjectState _sourceObjState = RuleSourceObjectState.NotSet;
        public RuleSourceObjectState SourceObjectState {
            get { return _sourceObjState; }
            // Raises Changed with no property name, so handlers receive a null name for this
            // property.
            set { _sourceObjState = value; OnChanged(); _RefreshIsValid(); }
        }

        #region Notify Changed

        public event System.EventHandler<RuleChangedEventArgs> Changed;
        protected void OnChanged(string propertyName = null)
        {
            // With no subscribers this does nothing, which is the case during construction.
            Changed?.Invoke(this, new RuleChangedEventArgs(this,propertyName));
        }

        #endregion

        /// <summary>
        /// Each concrete rule defines its own transfer object.
        /// </summary>
        public abstract RuleDto ToDto();
    }
}
