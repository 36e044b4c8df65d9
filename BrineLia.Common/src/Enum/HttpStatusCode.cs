/*
 * Each member holds its numeric HTTP code, so casting NotFound to int gives 404.
 */
namespace BrineLia.Common.Enum
{
    public enum HttpStatusCode
    {
        Ok = 200,
        BadRequest = 400,
        Unauthorized = 401,
        NotFound = 404,
        UnsupportedMediaType = 415,
        InternalServerError = 500
    }
}
