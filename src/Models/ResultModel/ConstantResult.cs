/*
 * Output model with two public string fields, telephone and technical.
 */
using System.Web;

namespace obdalia.Models.ResultModel
{
    public class ConstantResult
    {
        public string telephone;

        public string technical;
    }
}
