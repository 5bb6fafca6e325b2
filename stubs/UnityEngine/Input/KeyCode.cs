// Stand-in for the Unity engine's KeyCode: the keys the scripts read, with the engine's values.
namespace UnityEngine
{
    /// <summary>
    /// A key of the keyboard or a mouse button.
    /// </summary>
    public enum KeyCode
    {
        /// <summary>No key.</summary>
        None = 0,

        /// <summary>Space bar.</summary>
        Space = 32,

        /// <summary>Minus key.</summary>
        Minus = 45,

        /// <summary>Digit 0.</summary>
        Alpha0 = 48,

        /// <summary>Digit 1.</summary>
        Alpha1 = 49,

        /// <summary>Digit 2.</summary>
        Alpha2 = 50,

        /// <summary>Digit 3.</summary>
        Alpha3 = 51,

        /// <summary>Digit 4.</summary>
        Alpha4 = 52,

        /// <summary>Digit 5.</summary>
        Alpha5 = 53,

        /// <summary>Digit 6.</summary>
        Alpha6 = 54,

        /// <summary>Digit 7.</summary>
        Alpha7 = 55,

        /// <summary>Digit 8.</summary>
        Alpha8 = 56,

        /// <summary>Digit 9.</summary>
        Alpha9 = 57,

        /// <summary>Equals key.</summary>
        Equals = 61,

        /// <summary>A key.</summary>
        A = 97,

        /// <summary>B key.</summary>
        B = 98,

        /// <summary>C key.</summary>
        C = 99,

        /// <summary>D key.</summary>
        D = 100,

        /// <summary>E key.</summary>
        E = 101,

        /// <summary>F key.</summary>
        F = 102,

        /// <summary>G key.</summary>
        G = 103,

        /// <summary>H key.</summary>
        H = 104,

        /// <summary>I key.</summary>
        I = 105,

        /// <summary>J key.</summary>
        J = 106,

        /// <summary>K key.</summary>
        K = 107,

        /// <summary>L key.</summary>
        L = 108,

        /// <summary>M key.</summary>
        M = 109,

        /// <summary>N key.</summary>
        N = 110,

        /// <summary>O key.</summary>
        O = 111,

        /// <summary>P key.</summary>
        P = 112,

        /// <summary>Q key.</summary>
        Q = 113,

        /// <summary>R key.</summary>
        R = 114,

        /// <summary>S key.</summary>
        S = 115,

        /// <summary>T key.</summary>
        T = 116,

        /// <summary>U key.</summary>
        U = 117,

        /// <summary>V key.</summary>
        V = 118,

        /// <summary>W key.</summary>
        W = 119,

        /// <summary>X key.</summary>
        X = 120,

        /// <summary>Y key.</summary>
        Y = 121,

        /// <summary>Z key.</summary>
        Z = 122,

        /// <summary>Keypad plus.</summary>
        KeypadPlus = 270,

        /// <summary>Up arrow.</summary>
        UpArrow = 273,

        /// <summary>Down arrow.</summary>
        DownArrow = 274,

        /// <summary>Right arrow.</summary>
        RightArrow = 275,

        /// <summary>Left arrow.</summary>
        LeftArrow = 276,

        /// <summary>Right shift.</summary>
        RightShift = 303,

        /// <summary>Left shift.</summary>
        LeftShift = 304,

        /// <summary>Right control.</summary>
        RightControl = 305,

        /// <summary>Left control.</summary>
        LeftControl = 306,

        /// <summary>Left mouse button.</summary>
        Mouse0 = 323,

        /// <summary>Right mouse button.</summary>
        Mouse1 = 324,

        /// <summary>Middle mouse button.</summary>
        Mouse2 = 325,
    }
}
