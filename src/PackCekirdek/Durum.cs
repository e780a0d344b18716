/*
 * Declares Durum, a three-member enum whose default value is its first member, Kurulacak.
 */
using System.Runtime.Versioning;

namespace PackCekirdek
{
    public enum Durum { Kurulacak, Atlandi, Belirsiz }
}
