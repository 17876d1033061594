/*
 * A Button subclass that adds no members of its own.
 */
using System.Windows.Controls;

namespace CloudConnector.Controls
{
    public class EDButton : Button
    {
    }
}
