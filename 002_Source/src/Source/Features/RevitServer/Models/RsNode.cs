namespace prileren.Core.RevitServer.Models
{
    public enum RsNodeType { Server, Folder, Model }
}
