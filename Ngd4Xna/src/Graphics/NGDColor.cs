/*
 * Describes a surface material for XNA's BasicEffect as separate ambient, diffuse and specular
 * colours plus a specular exponent, an opacity and an optional name. The constructors build a
 * material either from explicit vectors or from a single Color, and ApplyColor copies a material
 * onto a BasicEffect. Twenty-four presets exposed as static properties build a new value on each
 * read, and Random picks one of them from a static table filled once when the type is initialised.
 * Because NGDColor is a struct, each read of a preset or table entry hands the caller its own
 * copy.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Ngd4Xna.Graphics
{
    public struct NGDColor
    {
        /// <summary>
        /// Multiplies the fractional shininess of the gem-free presets (metals and plastics) into a
        /// specular exponent, for example 0.25 * 256 = 64 and 0.6 * 256 = 153.6.
        /// </summary>
        const float glossPowerFactor = 256f;
        /// <summary>
        /// Scales the rubber presets' shininess: 0.078125 * 128 = 10, a low exponent that gives
        /// wide, dull highlights.
        /// </summary>
        const float flatPowerFactor = 128f;
        /// <summary>
        /// The fields are set only by the constructors and have no setters, so a value never
        /// changes after it is built; a default(NGDColor) has zero vectors, zero power and alpha,
        /// and a null name.
        /// </summary>
        Vector3 mAmbient;
        Vector3 mDiffuse;
        Vector3 mSpecular;
        float mSpecularPower;
        float mAlpha;
        string mName;

        /// <summary>
        /// Stores the given values unchanged with no range checks; an empty name marks the material
        /// as unnamed.
        /// </summary>
        public NGDColor(Vector3 ambient, Vector3 diffuse, Vector3 specular, float specularPower, float alpha)
        {
            mAmbient = ambient;
            mDiffuse = diffuse;
            mSpecular = specular;
            mSpecularPower = specularPower;
            mAlpha = alpha;
            mName = "";
        }
        
        /// <summary>
        /// Same as the unnamed constructor but keeps the caller's name as given, including null.
        /// </summary>
        public NGDColor(Vector3 ambient, Vector3 diffuse, Vector3 specular, float specularPower, float alpha, string name)
        {
            mAmbient = ambient;
            mDiffuse = diffuse;
            mSpecular = specular;
            mSpecularPower = specularPower;
            mAlpha = alpha;
            mName = name;
        }

        /// <summary>
        /// Uses one colour for ambient, diffuse and specular, so highlights take the surface's own
        /// hue. Color.ToVector3 maps each 0–255 channel to 0–1, so Color(255, 0, 0) gives (1, 0, 0)
        /// in all three slots. The exponent 64 equals 0.25 * glossPowerFactor, the same as the
        /// plastic presets, and the colour's own alpha channel is ignored in favour of 1.
        /// </summary>
        public NGDColor(Color color)
        {
            mAmbient = color.ToVector3();
            mDiffuse = color.ToVector3();
            mSpecular = color.ToVector3();
            mSpecularPower = 64f;
            mAlpha = 1f;
            mName = "";
        }

        /// <summary>
        /// Same single-colour material as the constructor above, with a name attached.
        /// </summary>
        public NGDColor(Color color, string name)
        {
            mAmbient = color.ToVector3();
            mDiffuse = color.ToVector3();
            mSpecular = color.ToVector3();
            mSpecularPower = 64f;
            mAlpha = 1f;
            mName = name;
        }

        /// <summary>
        /// Same single-colour material, but the opacity comes from the alpha argument rather than
        /// from the Color's alpha channel.
        /// </summary>
        public NGDColor(Color color, float alpha)
        {
            mAmbient = color.ToVector3();
            mDiffuse = color.ToVector3();
            mSpecular = color.ToVector3();
            mSpecularPower = 64f;
            mAlpha = alpha;
            mName = "";
        }
        /// <summary>
        /// Single-colour material with both an explicit opacity and a name.
        /// </summary>
        public NGDColor(Color color, float alpha, string name)
        {
            mAmbient = color.ToVector3();
            mDiffuse = color.ToVector3();
            mSpecular = color.ToVector3();
            mSpecularPower = 64f;
            mAlpha = alpha;
            mName = name;
        }

        /// <summary>
        /// Returns the ambient colour; ApplyColor feeds it to the effect's AmbientLightColor rather
        /// than to a material property.
        /// </summary>
        public Vector3 Ambiant { get { return mAmbient; } }
        public Vector3 Diffuse { get { return mDiffuse; } }
        public Vector3 Specular { get { return mSpecular; } }
        public float SpecularPower { get { return mSpecularPower; } }
        public float Alpha { get { return mAlpha; } }

        public string Name { get { return mName; } }

        /// <summary>
        /// Writes every material value onto the effect and switches it to per-pixel lighting with
        /// vertex colours off, so the material's colours are not mixed with per-vertex colours.
        /// Existing effect settings that are not listed here, such as textures or transforms, are
        /// left alone. BasicEffect is a class, so the changes are visible through every reference
        /// to the same effect.
        /// </summary>
        public static void ApplyColor(NGDColor color, ref BasicEffect effect)
        {
            // This runs first and turns lighting on with the effect's three default directional
            // lights, so it cannot overwrite the colours set below. Without lighting, the diffuse,
            // specular and power values have no visible effect.
            effect.EnableDefaultLighting();
            // Alpha below 1 only shows as transparency if the caller has set a blend state that
            // uses it.
            effect.Alpha = color.Alpha;
            effect.AmbientLightColor = color.Ambiant;
            effect.DiffuseColor = color.Diffuse;
            effect.SpecularColor = color.Specular;
            effect.SpecularPower = color.SpecularPower;
            // Computes lighting per pixel instead of per vertex, which keeps tight highlights from
            // high exponents such as Chrome's 153.6 from smearing across large triangles.
            effect.PreferPerPixelLighting = true;
            effect.VertexColorEnabled = false;
        }

        /// <summary>
        /// Each property getter runs once here during static initialisation, so the table holds 24
        /// fixed copies in this order. A new preset property is not returned by Random unless it is
        /// also added to this array.
        /// </summary>
        static NGDColor[] colors = new NGDColor[] { Emerald, Jade, Obsidian, Pearl, Ruby, Torquoise, Brass, Bronze, 
                              Chrome, Copper, Gold, Silver, BlackPlastic, CyanPlastic, GreenPlastic, RedPlastic, 
                              WhitePlastic, YellowPlastic, BlackRubber, CyanRubber, GreenRubber, RedRubber, WhiteRubber, YellowRubber};
        /// <summary>
        /// One generator shared by all calls to Random, created once with a time-based seed.
        /// </summary>
        static Random randomNumber = new Random();
        
        /// <summary>
        /// Next(24) returns an index from 0 to 23 inclusive, so every preset in the table is
        /// equally likely.
        /// </summary>
        public static NGDColor Random()
        {
            int i = randomNumber.Next(colors.Length);
            return colors[i];
        }

        /// <summary>
        /// The six gem presets give their specular exponent as a literal instead of scaling it by a
        /// factor; Emerald's 76.8 is the same as 0.3 * 256.
        /// </summary>
        public static NGDColor Emerald
        {
            get
            {
                return new
                NGDColor(new Vector3(0.0215f, 0.1745f, 0.0215f),
                       new Vector3(0.07568f, 0.61424f, 0.07568f),
                       new Vector3(0.633f, 0.727811f, 0.633f),
                       76.8f, 1f, "Emerald");
            }
        }

        public static NGDColor Jade
        {
            get
            {
                return new
                NGDColor(new Vector3(0.135f, 0.2225f, 0.1575f),
                       new Vector3(0.54f, 0.89f, 0.63f),
                       new Vector3(0.316228f, 0.316228f, 0.316228f),
                       12.8f, 1f, "Jade");
            }
        }

        public static NGDColor Obsidian
        {
            get
            {
                return new
                NGDColor(new Vector3(0.05375f, 0.05f, 0.06625f),
                       new Vector3(0.18275f, 0.17f, 0.22525f),
                       new Vector3(0.332741f, 0.328634f, 0.346435f),
                       38.4f, 1f, "Obsidian");
            }
        }

        public static NGDColor Pearl
        {
            get
            {
                return new
                NGDColor(new Vector3(0.25f, 0.20725f, 0.20725f),
                       new Vector3(1f, 0.829f, 0.829f),
                       new Vector3(0.296648f, 0.296648f, 0.296648f),
                       11.264f, 1f, "Pearl");
            }
        }

        public static NGDColor Ruby
        {
            get
            {
                return new
                NGDColor(new Vector3(0.1745f, 0.01175f, 0.01175f),
                       new Vector3(0.61424f, 0.04136f, 0.04136f),
                       new Vector3(0.727811f, 0.626959f, 0.626959f),
                       76.8f, 1f, "Ruby");
            }
        }

        public static NGDColor Torquoise
        {
            get
            {
                return new
                NGDColor(new Vector3(0.1f, 0.18725f, 0.1745f),
                       new Vector3(0.396f, 0.74151f, 0.69102f),
                       new Vector3(0.297254f, 0.30829f, 0.306678f),
                       12.8f, 1f, "Torquoise");
            }
        }

        /// <summary>
        /// Metal presets use glossPowerFactor, so Brass gets 0.21794872 * 256 ≈ 55.8 as its
        /// exponent.
        /// </summary>
        public static NGDColor Brass
        {
            get
            {
                return new
                NGDColor(new Vector3(0.329412f, 0.223529f, 0.027451f),
                       new Vector3(0.780392f, 0.568627f, 0.113725f),
                       new Vector3(0.992157f, 0.941176f, 0.807843f),
                       0.21794872f * glossPowerFactor, 1f, "Brass");
            }
        }

        /// <summary>
        /// Exponent 0.2 * 256 = 51.2.
        /// </summary>
        public static NGDColor Bronze
        {
            get
            {
                return new
                NGDColor(new Vector3(0.2125f, 0.1275f, 0.054f),
                       new Vector3(0.714f, 0.4284f, 0.18144f),
                       new Vector3(0.393548f, 0.271906f, 0.166721f),
                       0.2f * glossPowerFactor, 1f, "Bronze");
            }
        }

        /// <summary>
        /// Exponent 0.6 * 256 = 153.6, the highest of the presets, which gives the smallest and
        /// sharpest highlight.
        /// </summary>
        public static NGDColor Chrome
        {
            get
            {
                return new
                NGDColor(new Vector3(0.25f, 0.25f, 0.25f),
                       new Vector3(0.4f, 0.4f, 0.4f),
                       new Vector3(0.774597f, 0.774597f, 0.774597f),
                       0.6f * glossPowerFactor, 1f, "Chrome");
            }
        }

        /// <summary>
        /// Exponent 0.1 * 256 = 25.6, the lowest of the metals, which gives a broad highlight.
        /// </summary>
        public static NGDColor Copper
        {
            get
            {
                return new
                NGDColor(new Vector3(0.19125f, 0.0735f, 0.0225f),
                       new Vector3(0.7038f, 0.27048f, 0.0828f),
                       new Vector3(0.256777f, 0.137622f, 0.086014f),
                       0.1f * glossPowerFactor, 1f, "Copper");
            }
        }

        /// <summary>
        /// Exponent 0.4 * 256 = 102.4, shared with Silver.
        /// </summary>
        public static NGDColor Gold
        {
            get
            {
                return new
                NGDColor(new Vector3(0.24725f, 0.1995f, 0.0745f),
                       new Vector3(0.75164f, 0.60648f, 0.22648f),
                       new Vector3(0.628281f, 0.555802f, 0.366065f),
                       0.4f * glossPowerFactor, 1f, "Gold");
            }
        }
        /// <summary>
        /// Grey on all three channels, so only the light colours tint it.
        /// </summary>
        public static NGDColor Silver
        {
            get
            {
                return new
                NGDColor(new Vector3(0.19225f, 0.19225f, 0.19225f),
                       new Vector3(0.50754f, 0.50754f, 0.50754f),
                       new Vector3(0.508273f, 0.508273f, 0.508273f),
                       0.4f * glossPowerFactor, 1f, "Silver");
            }
        }
        /// <summary>
        /// Black, green, red, white and yellow plastic have zero ambient, so faces lit only by
        /// ambient light render black; CyanPlastic is the one plastic with a small ambient term.
        /// </summary>
        public static NGDColor BlackPlastic
        {
            get
            {
                return new NGDColor(new Vector3(0, 0, 0),
                                       new Vector3(0.01f, 0.01f, 0.01f),
                                       new Vector3(0.5f, 0.5f, 0.5f),
                                       .25f * glossPowerFactor, 1f, "Black Plastic");
            }
        }
        public static NGDColor CyanPlastic
        {
            get
            {
                // The diffuse is given as channel fractions of 255, so 130 / 255 ≈ 0.51 for green
                // and blue and 0 for red.
                return new NGDColor(new Vector3(0, 0.1f, 0.06f),
                                       new Vector3(0.0f / 255f, 130f / 255f, 130f / 255f),
                                       new Vector3(0.50196075f, 0.50196075f, 0.50196075f),
                                       .25f * glossPowerFactor, 1f, "Cyan Plastic");
            }
        }
        public static NGDColor GreenPlastic
        {
            get
            {
                return new NGDColor(new Vector3(0, 0, 0),
                                       new Vector3(0.1f, 0.35f, .1f),
                                       new Vector3(0.45f, 0.55f, 0.45f),
                                       .25f * glossPowerFactor, 1f, "Green Plastic");
            }
        }
        public static NGDColor RedPlastic
        {
            get
            {
                return new NGDColor(new Vector3(0, 0, 0),
                                       new Vector3(0.5f, 0f, 0.0f),
                                       new Vector3(0.7f, 0.6f, 0.6f),
                                       .25f * glossPowerFactor, 1f, "Red Plastic");
            }
        }
        public static NGDColor WhitePlastic
        {
            get
            {
                return new NGDColor(new Vector3(0, 0, 0),
                                       new Vector3(.55f, .55f, .55f),
                                       new Vector3(.7f, .7f, .7f),
                                       .25f * glossPowerFactor, 1f, "White Plastic");
            }
        }
        public static NGDColor YellowPlastic
        {
            get
            {
                return new NGDColor(new Vector3(0, 0, 0),
                                       new Vector3(0.5f, 0.5f, 0.0f),
                                       new Vector3(0.6f, 0.6f, 0.5f),
                                       .25f * glossPowerFactor, 1f, "Yellow Plastic");
            }
        }
        /// <summary>
        /// Rubbers use flatPowerFactor for an exponent of 10, and their specular colour keeps the
        /// surface hue.
        /// </summary>
        public static NGDColor BlackRubber
        {
            get
            {
                return new NGDColor(new Vector3(0.02f, 0.02f, 0.02f),
                                       new Vector3(0.01f, 0.01f, 0.01f),
                                       new Vector3(0.4f, 0.4f, 0.4f),
                                       .078125f * flatPowerFactor, 1f, "Black Rubber");
            }
        }
        public static NGDColor CyanRubber
        {
            get
            {
                // The specular colour is cyan, so highlights on this rubber are tinted instead of
                // white.
                return new NGDColor(new Vector3(0, 0.05f, 0.05f),
                                       new Vector3(0.4f, 0.5f, 0.5f),
                                       new Vector3(0.04f, 0.7f, 0.7f),
                                       .078125f * flatPowerFactor, 1f, "Cyan Rubber");
            }
        }
        public static NGDColor GreenRubber
        {
            get
            {
                return new NGDColor(new Vector3(0, 0.05f, 0),
                                       new Vector3(0.4f, 0.5f, 0.4f),
                                       new Vector3(0.04f, 0.7f, 0.04f),
                                       .078125f * flatPowerFactor, 1f, "Green Rubber");
            }
        }
        public static NGDColor RedRubber
        {
            get
            {
                return new NGDColor(new Vector3(0.05f, 0f, 0f),
                                       new Vector3(0.5f, 0.4f, 0.4f),
                                       new Vector3(0.7f, 0.04f, 0.04f),
                                       .078125f * flatPowerFactor, 1f, "Red Rubber");
            }
        }
        public static NGDColor WhiteRubber
        {
            get
            {
                return new NGDColor(new Vector3(0.05f, 0.05f, 0.05f),
                                       new Vector3(0.5f, 0.5f, 0.5f),
                                       new Vector3(0.7f, 0.7f, 0.7f),
                                       .078125f * flatPowerFactor, 1f, "White Rubber");
            }
        }
        /// <summary>
        /// Last entry in the Random table.
        /// </summary>
        public static NGDColor YellowRubber
        {
            get
            {
                return new NGDColor(new Vector3(0.05f, 0.05f, 0f),
                                       new Vector3(0.5f, 0.5f, 0.4f),
                                       new Vector3(0.7f, 0.7f, 0.04f),
                                       .078125f * flatPowerFactor, 1f, "Yellow Rubber");
            }
        }

    }
}
