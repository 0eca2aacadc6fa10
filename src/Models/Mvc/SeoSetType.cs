/*
 * Bit flags for SEO data and microdata; All sets both bits.
 */
using System;

namespace Elvavex.Web.Models.Mvc;

[Flags]
public enum SeoSetType
{
    Seo = 0b_0001,
    Microdata = 0b_0010,
    All = Seo | Microdata 
}
