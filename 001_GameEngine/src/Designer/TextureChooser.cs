/*
 * Offers a designer property a dropdown of names: each request copies the shared static Textures
 * list into a new array, so later edits to the list appear the next time it opens.
 */
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;

namespace GameEngine.Designer
{
    public class TextureChooser : StringConverter 
    {
        /// "static" listring of texture names / "animations"
        public static List<string> Textures = new List<string>(); 
    
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context) 
        { 
            return true; 
        } 

        public override System.ComponentModel.TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context) 
        { 
            return new TypeConverter.StandardValuesCollection(Textures.ToArray()); 
        }     
    }
}
