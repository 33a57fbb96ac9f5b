using System.Runtime.Serialization;

namespace Atom.Core;
/// <summary>
/// Represent a couple of an Id and a string. It is useful when you want to store 2 info in a single property like TreeListNode is
/// </summary>
[Serializable, DataContract]
public class CoupleGuidText : IComparable, ICloneable
{
    /// <summary>
    /// The text stored
    /// </summary>
    private string _text;
    /// <summary>
    /// The unique identifier stored
    /// </summary>
    private Guid _id;
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="id">The identifier</param>
    /// <param name="text">The text</param>
    public CoupleGuidText(Guid id, string text)
    {
        _id = new Guid(id.ToByteArray());
        _text = text;
    }
    /// <summary>
    /// Constructor
    /// </summary>
    public CoupleGuidText()
    {
        _id = Guid.Empty;
        _text = string.Empty;
    }
    /// <summary>
    /// Get or set the text
    /// </summary>
    [DataMember(Order = 1)]
    public string Text
    {
        get
        {
            return _text;
        }
        set
        {
            _text = value;
        }
    }
    /// <summary>
    /// Get or set the identifier
    /// </summary>
    [DataMember(Order = 2)]
    public Guid Id
    {
        get
        {
            return _id;
        }
        set
        {
            _id = value;
        }
    }

    /// <summary>
    /// Override ToString byte returning the Text
    /// </summary>
    /// <returns>The text</returns>
    public override string ToString()
    {
        if (!string.IsNullOrEmpty(Text))
        {
            return Text;
        }
        return string.Empty;
    }
    /// <summary>
    /// Override object equals operator
    /// </summary>
    /// <param name="obj">The object to be compared to</param>
    /// <returns>true if the specified object is equal to the current object otherwise false</returns>
    public override bool Equals(object obj)
    {
        if (obj == null)
        {
            return false;
        }
        else if (obj is CoupleGuidText)
        {
            CoupleGuidText other = obj as CoupleGuidText;
            if (!(other._id == _id && other._text == _text))
            {
                return false;
            }
            return true;
        }
        return false;
    }
    /// <summary>
    /// Override GetHashCode method
    /// </summary>
    /// <returns>The instance hash code</returns>
    public override int GetHashCode()
    {
        return _id.GetHashCode();
    }
    /// <summary>
    /// Create a duplicate of an instance
    /// </summary>
    /// <returns>A new instance of CoupleGuidText</returns>
    public object Clone()
    {
        return new CoupleGuidText(_id, _text);
    }
    /// <summary>
    /// Implement IComparable of CoupleGuidText based on Text
    /// </summary>
    /// <param name="obj">The CoupleGuidText object to compare</param>
    /// <returns>1 if self is greater than obj else -1 or 0</returns>
    public int CompareTo(object obj)
    {
        CoupleGuidText other = (CoupleGuidText)obj;
        return _text.CompareTo(other._text);
    }
}
