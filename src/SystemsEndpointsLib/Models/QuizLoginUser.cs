/*
 * Serialized as the JSON body by QuizController.authQuizApp, which sets LanguageID to 0.
 */
namespace SystemsEndpointsLib.Models
{
    internal class QuizLoginUser
    {
        public string Login { get; set; }
        public string Password { get; set; }
        public int LanguageID { get; set; }
    }
}
