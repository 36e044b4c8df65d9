/*
 * Carries the outcome of a signing attempt as one of four SignState values, plus message,
 * exception and document text.
 */
namespace Minolin.DranoTia.WinClient.Business.Dto;

public class SignDocumentResult
{
    public SignState SignState { get; set; }
    public string Message { get; set; }
    public string Exception { get; set; }
    public string Document { get; set; }
}

public enum SignState
{
    Signed,
    Canceled,
    Error,
    Timeout
}
