using System;
using System.ComponentModel;
using System.Security.Permissions;

/// <summary>
/// GlobalizedPropertyDescriptor extends the PropertyDescriptor class, providing additional
/// information about specific object properties.
/// </summary>
internal class GlobalizedPropertyDescriptor : PropertyDescriptor {
	/// Store the base property descriptor.
	private PropertyDescriptor      m_BasePropertyDescriptor;
	/// A localized string to replace the property's Display Name meta-data.
	private string                  m_LocalizedDisplayName;
	private bool                    m_IsReadOnly;

	/// Initializes a new instance of the GlobalizedPropertyDescriptor class.
	public GlobalizedPropertyDescriptor(PropertyDescriptor BasePropertyDescriptor) :
	base(BasePropertyDescriptor) {
		m_BasePropertyDescriptor = BasePropertyDescriptor;
		// With no localized name given, the base descriptor's own display name is used unchanged.
		m_LocalizedDisplayName = m_BasePropertyDescriptor.DisplayName;
		// Both the display name and read-only status are copied once here. Later changes reported
		// by the base descriptor do not show through DisplayName or IsReadOnly.
		m_IsReadOnly = m_BasePropertyDescriptor.IsReadOnly;
	}
	public GlobalizedPropertyDescriptor(PropertyDescriptor BasePropertyDescriptor,
		string LocalizedDisplayName, bool IsReadOnly) : base(BasePropertyDescriptor) {
		m_BasePropertyDescriptor = BasePropertyDescriptor;
		m_LocalizedDisplayName = LocalizedDisplayName;
		// The OR means the argument can only add read-only status: a property that is read-only in
		// the base descriptor stays read-only even when IsReadOnly is false.
		m_IsReadOnly = m_BasePropertyDescriptor.IsReadOnly | IsReadOnly;
	}

	/// When overridden in a derived object, returns whether resetting the object invokes SetValue.
	public override bool CanResetValue(object component) {
		return m_BasePropertyDescriptor.CanResetValue(component);
	}

	/// When overridden in a derived object, returns the type of the component this property is bound to.
	public override Type ComponentType {get {
		return m_BasePropertyDescriptor.ComponentType;
	}}

	/// When overridden in a derived object, gets the name that can be displayed in a window like a
	///  Properties window.
	public override string DisplayName {get {
		return m_LocalizedDisplayName;
	}}

	/// When overridden in a derived object, gets the value of the property on a component.
	public override object GetValue(object component) {
		return m_BasePropertyDescriptor.GetValue(component);
	}

	/// When overridden in a derived object, gets a value indicating whether this property
	///  is read-only.
	public override bool IsReadOnly {get {
		return m_IsReadOnly;
	}}

    /// When overridden in a derived object, gets the name of the member.
    public override string Name {get {
		return m_BasePropertyDescriptor.Name;
	}}

	/// When overridden in a derived object, gets the type of the property.
	public override Type PropertyType {get {
		return m_BasePropertyDescriptor.PropertyType;
	}}

	/// When overridden in a derived object, resets the value for this property of the component.
	public override void ResetValue(object component) {m_BasePropertyDescriptor.ResetValue(component);}

	/// When overridden in a derived object, indicates whether the value of this property needs
	///  to be persisted.
	public override bool ShouldSerializeValue(object component) {
		return m_BasePropertyDescriptor.ShouldSerializeValue(component);
	}

	/// When overridden in a derived object, sets the value of the component to a different value.
	public override void SetValue(object component, object value) {
		// Writes go straight to the base descriptor. The IsReadOnly value reported by this class
		// is not checked here, so a wrapper marked read-only over a writable property still
		// writes.
		m_BasePropertyDescriptor.SetValue(component, value);
	}
}
