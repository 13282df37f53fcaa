/*
 * Declares four states an update can be in, up-to-date through installable.
 */
using System.Windows.Forms;

namespace PDAClient.Models
{
    public enum UpdateState { UpToDate, Downloadable, MustPost, Installable }
}
