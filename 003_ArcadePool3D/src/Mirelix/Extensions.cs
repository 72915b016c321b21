namespace Mirelix
{
    using UnityEngine;

    /// <summary>
    /// Animation callback
    /// </summary>
    public class AnimCallBack : MonoBehaviour
    {
        /// <summary>
        /// Holds a single callback. Setting a new one replaces the old one.
        /// </summary>
        private System.Action cBack;
        // Called from special animation time beacon
        public void EndCallBack()
        {
            // It is not cleared after firing, so each animation event calls it again. With nothing
            // set, this is a no-op.
            cBack?.Invoke();
        }

        public void SetEndCallBack(System.Action cBack)
        {
            this.cBack = cBack;
        }
    }

    /// <summary>
    /// Return lerp objects scale and offset from parent scale and offset
    /// </summary>
    public class LerpScale
    {
        public float scale = 1f;
        public Vector3 offset = Vector3.zero;

        /// <summary>
        /// See if Lerp scale containing the same scale and offsets 
        /// </summary>
        public static bool operator ==(LerpScale lS1, LerpScale lS2)
        {
            if ((object)lS1 == null || (object)lS2 == null) return (object)lS1 == (object)lS2;
            // scale is compared exactly, while Unity's Vector3 == tolerates tiny differences in
            // offset.
            return lS1.scale == lS2.scale && lS1.offset == lS2.offset;
        }

        /// <summary>
        /// See if Lerp scale containing different scale or offsets 
        /// </summary>
        public static bool operator !=(LerpScale lS1, LerpScale lS2)
        {
            if ((object)lS1 == null || (object)lS2 == null) return (object)lS1 != (object)lS2;
            return lS1.scale != lS2.scale || lS1.offset != lS2.offset;
        }

        public override int GetHashCode() => base.GetHashCode();

        public override bool Equals(object obj) => base.Equals(obj);
    }

    /// <summary>
    /// Name array attribute in inspector
    /// </summary>
    public class NamedArrayAttribute : PropertyAttribute
    {
        /// <summary>
        /// Kept as passed in.
        /// </summary>
        public readonly string[] names;
        public NamedArrayAttribute(string[] names)
        {
            this.names = names;
        }
    }

    /// <summary>
    /// Array with label element
    /// </summary>
    public class ArrayElementTitleAttribute : PropertyAttribute
    {
        /// <summary>
        /// Name of the field inside each element that supplies its title.
        /// </summary>
        public string Varname;
        public ArrayElementTitleAttribute(string ElementTitleVar)
        {
            Varname = ElementTitleVar;
        }
    }

    /// <summary>
    /// Sets field show only in inspector
    /// </summary>
    public class ShowOnlyAttribute : PropertyAttribute { }

    /// <summary>
    /// Sets field read only in inspector
    /// </summary>
    public class ReadOnlyAttribute : PropertyAttribute { }

    /// <summary>
    /// Show object if bool variable is true
    /// </summary>
    public class ShowIfTrueAttribute : PropertyAttribute
    {
        /// <summary>
        /// Name of the bool field that controls visibility.
        /// </summary>
        public string Varname;
        public ShowIfTrueAttribute(string boolVariable)
        {
            Varname = boolVariable;
        }
    }

    /// <summary>
    /// Makes variable show a warning if it's not set
    /// </summary>
    public class ExpectNotNullAttribute : PropertyAttribute { }   
}
