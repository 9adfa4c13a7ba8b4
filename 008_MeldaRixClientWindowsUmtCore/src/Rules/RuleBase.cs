/*
 * Base for rules that hold an ID, account, name, status flags and a source object of type T,
 * raising Changed on each property set. SetSourceObject casts the given object to T and assigns
 * SourceObjectState, whose setter reruns RefreshIsValid; changing AccountId also reruns it.
 * RefreshIsValid lists the names of failing fields in invalidFields and sets IsValid only when
 * that list is empty.
 */
using System;
using System.Collections.Generic;
using MeldaRix.Lorroro;

namespace MeldaRix.Client.Windows.Umt.Core.Rules {
	public abstract class RuleBase<T> : IRule where T : class, IADObject {
		private bool isValid;
		private RuleSourceObjectState sourceObjState = RuleSourceObjectState.NotSet;
		protected List<string> invalidFields;
		private string name;
		private string acctid;
		private bool canCreate;
		private bool canUpdate;
		protected T sourceObj;
		/// <summary>
		/// Gets a new GUID as ID; with no account or source object yet, validation leaves IsValid
		/// false with SourceObject and AccountId listed.
		/// </summary>
		protected RuleBase() {
			ID = Guid.NewGuid().ToString();
			invalidFields = new List<string>(1);
			RefreshIsValid();
		}
		protected RuleBase(string id, string accountid, string name) {
			ID = id;
			acctid = accountid;
			// A blank name falls back to the ID, so id "r1" with name " " yields Name "r1".
			this.name = string.IsNullOrWhiteSpace(name) ? id : name;
			invalidFields = new List<string>(1);
			RefreshIsValid();
		}
		public abstract RuleDto ToDto();
		public bool IsValid {
			get { return isValid; }
			protected set {
				isValid = value;
				OnChanged("IsValid");
			}
		}
		public IEnumerable<string> InvalidFields {
			get { return invalidFields; }
		}
		public string ID {
			get; }
		public string Name {
			get { return name; }
			set {
				name = value;
				OnChanged("Name");
			}
		}
		public string AccountId {
			get { return acctid; }
			set {
				acctid = value;
				OnChanged("AccountId");
				RefreshIsValid();
			}
		}
		protected virtual void RefreshIsValid() {
			// Rebuilds the list from scratch on each call, so earlier failures never linger.
			if (invalidFields == null) {
				invalidFields = new List<string>(1);
			} else {
				invalidFields.Clear();
			}
			if (string.IsNullOrWhiteSpace(ID)) {
				invalidFields.Add("ID");
			}
			// The state is checked only when an object is present, so a null object reports
			// SourceObject alone.
			if (SourceObject == null) {
				invalidFields.Add("SourceObject");
			} else if (SourceObjectState != RuleSourceObjectState.OK) {
				invalidFields.Add("SourceObjectState");
			}
			if (string.IsNullOrWhiteSpace(AccountId)) {
				invalidFields.Add("AccountId");
			}
			// The setter raises Changed even when the value is unchanged.
			IsValid = invalidFields.Count < 1;
		}
		public bool CanCreate {
			get { return canCreate; }
			set {
				canCreate = value;
				OnChanged("CanCreate");
			}
		}
		public bool CanUpdate {
			get { return canUpdate; }
			set {
				canUpdate = value;
				OnChanged("CanUpdate");
			}
		}
		private bool isActive;
		public bool IsActive {
			get { return isActive; }
			set {
				isActive = value;
				OnChanged("IsActive");
			}
		}
		private bool hasBeenScheduled;
		public bool HasBeenScheduled {
			get { return hasBeenScheduled; }
			set {
				hasBeenScheduled = value;
				OnChanged("HasBeenScheduled");
			}
		}
		private bool hasConflicts;
		public bool HasConflicts {
			get { return hasConflicts; }
			set {
				hasConflicts = value;
				OnChanged("HasConflicts");
			}
		}
		public IADObject SourceObject {
			get { return sourceObj; }
		}
		public virtual void SetSourceObject(IADObject obj, RuleSourceObjectState state = RuleSourceObjectState.OK) {
			if (obj == null) {
				sourceObj = null;
				SourceObjectState = RuleSourceObjectState.NotSet;
				return;
			}
			// An object of another type casts to null here, which records InvalidType, yet
			// RefreshIsValid then reports SourceObject because sourceObj is null.
			sourceObj = obj as T;
			SourceObjectState = sourceObj == null
				? RuleSourceObjectState.InvalidType
				: state;
		}
		public RuleSourceObjectState SourceObjectState {
			get { return sourceObjState; }
			set {
				sourceObjState = value;
				// Raises Changed with a null property name.
				OnChanged();
				RefreshIsValid();
			}
		}
		public event EventHandler<RuleChangedEventArgs> Changed;
		protected void OnChanged(string propertyName = null) {
			Changed?.Invoke(this, new RuleChangedEventArgs(this, propertyName));
		}
	}
}
