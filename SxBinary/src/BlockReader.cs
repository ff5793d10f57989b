/*
 * Declares a delegate that takes a character array and two integers and returns an integer.
 */
using System.Windows;
using System.Windows.Controls;
using Visibility = System.Windows.Visibility;

namespace SxBinary
{
    public delegate int BlockReader(char[] block, int index, int number);
}
