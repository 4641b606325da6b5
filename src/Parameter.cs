/*
 * Holds one value of a type chosen at run time in a form Unity can serialize, with one serialized
 * field per supported kind and a type-name string that picks which field is live. The Type
 * property turns that name into a System.Type on first use and caches it, and setting ValueType
 * drops the cache. Value checks the resolved type and forwards to the matching typed property, so
 * callers can read and write through object without knowing the kind. Enums are stored as a member
 * name and parsed into a cached object on demand. Any type that is not matched, including a name
 * that cannot be resolved, uses the ScriptableObject field.
 */
using UnityEngine;
using System;

[Serializable]
public class Parameter 
{
    /// <summary>
    /// The enum is kept as its member name in a string, because its concrete type is only known
    /// from valueType at run time.
    /// </summary>
    [SerializeField]
    private string enumValue = string.Empty;

    [SerializeField]
    bool boolValue;
    [SerializeField]
    int intValue;
    [SerializeField]
    float floatValue;
    [SerializeField]
    string stringValue;

    [SerializeField]
    AnimationCurve animationCurveValue;
    [SerializeField]
    Color colorValue;
    [SerializeField]
    Vector2 vector2Value;
    [SerializeField]
    Vector3 vector3Value;
    [SerializeField]
    AudioClip audioClipValue;
    [SerializeField]
    Material materialValue;
    [SerializeField]
    Texture2D texture2DValue;
    [SerializeField]
    Sprite spriteValue;
    [SerializeField]
    GameObject gameObjectValue;
    [SerializeField]
    Mesh meshValue;
    [SerializeField]
    ScriptableObject scriptableObjetValue;

    /// <summary>
    /// The name given to Type.GetType. If it cannot be resolved, Type is null and Value reads and
    /// writes the ScriptableObject field.
    /// </summary>
    [SerializeField]
    string valueType = "ScriptableObject";

    /// <summary>
    /// Resolved form of valueType. It is not serialized, so it is rebuilt on the first Type read
    /// after loading.
    /// </summary>
    private Type _type;

    /// <summary>
    /// Parsed form of enumValue. It is not serialized, so after loading EnumObject parses it again
    /// from the stored name.
    /// </summary>
    private object _enum;

    /// <summary>
    /// Stores the name only. Resolution waits until Type is first read.
    /// </summary>
    public Parameter(string type)
    {
        valueType = type;
    }

    public Type Type
    {
        get
        {
            // A failed lookup leaves _type null, so GetType runs again on every later read.
            if (_type == null)
            {
                _type = Type.GetType(valueType);
            }

            return _type;
        }
    }

    public string ValueType
    {
        get
        {
            return valueType;
        }

        set
        {
            // Clears the cache first so the next Type read resolves the new name rather than
            // returning the old type.
            _type = null;
            valueType = value;
        }
    }
    public bool BoolValue
    {
        get
        {
            return this.boolValue;
        }
        set
        {
            this.boolValue = value;
        }

    }
    public int IntValue
    {
        get
        {
            return this.intValue;
        }
        set
        {
            this.intValue = value;
        }

    }
    public float FloatValue
    {
        get
        {
            return this.floatValue;
        }
        set
        {
            this.floatValue = value;
        }
    }
    public AudioClip AudioClipValue
    {
        get
        {
            return this.audioClipValue;
        }
        set
        {
            this.audioClipValue = value;
        }
    }
    public GameObject GameObjectValue
    {
        get
        {
            return this.gameObjectValue;
        }
        set
        {
            this.gameObjectValue = value;
        }
    }
    public Mesh MeshValue
    {
        get
        {
            return this.meshValue;
        }
        set
        {
            this.meshValue = value;
        }
    }
    public Texture2D Texture2DValue
    {
        get
        {
            return this.texture2DValue;
        }
        set
        {
            this.texture2DValue = value;
        }
    }
    public Material MaterialValue
    {
        get
        {
            return this.materialValue;
        }
        set
        {
            this.materialValue = value;
        }
    }
    public Sprite SpriteValue
    {
        get
        {
            return this.spriteValue;
        }
        set
        {
            this.spriteValue = value;
        }
    }

    public string EnumString
    {
        get
        {
            // An empty name defaults to the member whose numeric value is 0, for example enum
            // {A=0, B=1} gives "A". Enum.ToString returns "0" when no member has that value. A
            // null Type makes Enum.ToObject throw.
            if (string.IsNullOrEmpty(enumValue))
            {
                enumValue = Enum.ToObject(Type, 0).ToString();
            }

            return enumValue;
        }
        set
        {
            enumValue = value;
        }
    }

    public object EnumObject
    {
        get
        {
            if (_enum == null)
            {
                // The parse ignores case and the result is cached. A name that matches no member
                // makes Enum.Parse throw.
                _enum = Enum.Parse(Type, EnumString, true);
            }

            return _enum;
        }
        set
        {
            // Setting the object also rewrites the stored name, so the value survives
            // serialization. A null value throws at ToString.
            _enum = value;
            EnumString = _enum.ToString();
        }
    }

    public string StringValue
    {
        get
        {
            // Turns a null field into an empty string, so readers never get null back.
            if (stringValue == null)
            {
                stringValue = string.Empty;
            }
            return this.stringValue;
        }
        set
        {
            this.stringValue = value;
        }
    }
    public Vector2 Vector2Value
    {
        get
        {
            return this.vector2Value;
        }
        set
        {
            this.vector2Value = value;
        }
    }
    public Vector3 Vector3Value
    {
        get
        {
            return this.vector3Value;
        }
        set
        {
            this.vector3Value = value;
        }
    }
    public ScriptableObject ScriptableObjectValue
    {
        get
        {
            return this.scriptableObjetValue;
        }
        set
        {
            this.scriptableObjetValue = value;
        }
    }
    public Color ColorValue
    {
        get
        {
            return this.colorValue;
        }
        set
        {
            this.colorValue = value;
        }
    }
    public AnimationCurve AnimationCurveValue
    {
        get
        {
            // Creates an empty curve on demand so callers always get a usable instance.
            if (animationCurveValue == null)
            {
                animationCurveValue = new AnimationCurve();
            }
            return animationCurveValue;
        }
        set
        {
            animationCurveValue = value;
        }
    }

    public object Value
    {
        get
        {
            // Each comparison reads Type. The cache means the name is resolved once, not once per
            // branch.
            if (Type == typeof(bool))
            {
                return BoolValue;
            }
            else if (Type == typeof(int))
            {
                return IntValue;
            }
            else if (Type == typeof(float))
            {
                return FloatValue;
            }
            else if (Type == typeof(string))
            {
                return StringValue;
            }
            else if (Type == typeof(Color))
            {
                return ColorValue;
            }
            else if (Type == typeof(Vector2))
            {
                return Vector2Value;
            }
            else if (Type == typeof(Vector3))
            {
                return Vector3Value;
            }
            else if (Type == typeof(AudioClip))
            {
                return AudioClipValue;
            }
            else if (Type == typeof(Mesh))
            {
                return MeshValue;
            }
            else if (Type == typeof(Sprite))
            {
                return SpriteValue;
            }
            else if (Type == typeof(AnimationCurve))
            {
                return AnimationCurveValue;
            }
            else if (Type == typeof(Texture2D))
            {
                return Texture2DValue;
            }
            else if (Type == typeof(GameObject))
            {
                return GameObjectValue;
            }
            else if (Type == typeof(Material))
            {
                return MaterialValue;
            }
            else if (Type != null && Type.IsEnum)
            {
                // IsDefined checks the stored name before EnumObject parses it. For enum {Low,
                // High} with a stored "Medium", the fallback below returns Low instead of
                // throwing.
                if (Enum.IsDefined(Type, EnumString))
                {
                    return EnumObject;
                }

                // Falls back to the first entry of Enum.GetValues when the stored name is not a
                // defined member.
                return Enum.GetValues(Type).GetValue(0);
            }
            else
            {
                // Reached when Type is null or is none of the kinds above.
                return ScriptableObjectValue;
            }
        }
        set
        {
            // Each cast must match the boxed type exactly. With Type float, a boxed int 1 throws
            // InvalidCastException and does not convert to 1f.
            if (Type == typeof(bool))
            {
                BoolValue = (bool)value;
            }
            else if (Type == typeof(int))
            {
                IntValue = (int)value;
            }
            else if (Type == typeof(float))
            {
                FloatValue = (float)value;
            }
            else if (Type == typeof(string))
            {
                StringValue = (string)value;
            }
            else if (Type == typeof(AnimationCurve))
            {
                AnimationCurveValue = (AnimationCurve)value;
            }
            else if (Type == typeof(Color))
            {
                ColorValue = (Color)value;
            }
            else if (Type == typeof(Vector2))
            {
                Vector2Value = (Vector2)value;
            }
            else if (Type == typeof(Vector3))
            {
                Vector3Value = (Vector3)value;
            }
            else if (Type == typeof(AudioClip))
            {
                AudioClipValue = (AudioClip)value;
            }
            else if (Type == typeof(Mesh))
            {
                MeshValue = (Mesh)value;
            }
            else if (Type == typeof(Texture2D))
            {
                Texture2DValue = (Texture2D)value;
            }
            else if (Type == typeof(Sprite))
            {
                SpriteValue = (Sprite)value;
            }
            else if (Type == typeof(Material))
            {
                MaterialValue = (Material)value;
            }
            else if (Type == typeof(GameObject))
            {
                GameObjectValue = (GameObject)value;
            }
            else if (Type != null && Type.IsEnum)
            {
                // Goes through EnumObject so the member name is written to the serialized string
                // as well.
                EnumObject = value;
            }
            else
            {
                // Also reached when the type name cannot be resolved. A value that is not a
                // ScriptableObject throws on the cast, while null is stored as is.
                ScriptableObjectValue = (ScriptableObject)value;
            }
        }
    }
}
