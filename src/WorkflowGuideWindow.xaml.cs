/*
 * Shows a step-by-step guide whose current step is the selected index of StepsList. Each selection
 * change calls Render, which fills the counter, title, description, action, warning and Next
 * button text from Localization keys built from that index. Next_Click moves the selection forward
 * and wraps around. When navigation is allowed, GoToStep_Click stores the clamped step in
 * SelectedDestination and sets DialogResult to true. A caller using ShowDialog should read
 * SelectedDestination only after that true result.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace CyroRen;

public partial class WorkflowGuideWindow : Window
{
    /// <summary>
    /// The number of entries here is the step count used by every clamp, the counter and the
    /// wrap-around in Next_Click.
    /// </summary>
    private readonly string[] _titles =
    [
        "Importa Excel o descubre keywords",
        "Genera propuestas y marca tus favoritas",
        "Consulta dominios antes de decidir",
        "Compara ofertas en la cartera",
        "Registra la contratación y revisa vencimientos"
    ];

    private readonly string[] _descriptions =
    [
        "Puedes importar un Excel o pulsar «Descubrir keywords sin Excel»: describe un tema, genera sugerencias y marca las mejores. No se inventan volúmenes ni competencia.",
        "Elige un generador sencillo o el creativo opcional. El programa sugiere nombres, no confirma si se pueden registrar. Solo debes marcar los que te interesen.",
        "Las propuestas seleccionadas se envían a la pestaña Lote / batch. Una vez allí pulsa Consultar dominios; la consulta no se inicia hasta que lo decides.",
        "En Cartera puedes guardar candidatos y anotar ofertas de diversos registradores. Es una comparación de precios introducidos por ti, no una contratación automática.",
        "Cuando hayas comprado un dominio, selecciona la fase Contratado e introduce registrador y fecha de caducidad. CyroRen mostrará avisos cuando abras la cartera."
    ];

    private readonly string[] _actions =
    [
        "Elige «Descubrir keywords sin Excel» para empezar con una descripción y generar ideas. O pulsa «1 · Abrir Excel, CSV o TXT» si ya tienes un estudio. El volumen solo se toma de datos importados.",
        "Pulsa «3 · Generar propuestas clásicas» o despliega «Generación automática creativa». Marca casillas en la tabla (o «Marcar 30 mejores»). A continuación usa «4 · Enviar marcadas a consulta».",
        "En el lote revisa los nombres y extensiones y pulsa «Consultar dominios». Selecciona una fila para leer la evidencia. «Posiblemente libre» NO significa compra garantizada.",
        "Guarda los dominios interesantes en Cartera. Selecciona uno, usa la ficha para cambiar su fase y anota las ofertas; compara alta y renovación antes de elegir.",
        "En Cartera elige «Contratado», añade registrador, fecha de alta y vencimiento y guarda la ficha. Abre periódicamente la cartera y exporta una copia JSON o un informe HTML."
    ];

    private readonly string[] _warnings =
    [
        "Sin columna de volumen, CyroRen no inventa números de búsquedas.",
        "Las puntuaciones son orientativas; comprueba marcas, legibilidad y actividad real del negocio.",
        "DNS activo no confirma legalmente la titularidad ni la disponibilidad de un .es.",
        "El coste a tres años es una estimación: añade impuestos, privacidad, transferencias y condiciones de renovación.",
        "Los avisos aparecen al abrir Cartera: no son notificaciones en segundo plano ni renuevan dominios."
    ];

    /// <summary>
    /// Stays -1 unless GoToStep_Click runs, so a caller can tell a confirmed jump from a plain
    /// close.
    /// </summary>
    public int SelectedDestination { get; private set; } = -1;

    /// <summary>
    /// An out-of-range startingStep is clamped, so 9 opens step index 4 and -2 opens index 0.
    /// </summary>
    public WorkflowGuideWindow(int startingStep = 0, bool allowNavigation = false)
    {
        InitializeComponent();
        GoToStepButton.Visibility = allowNavigation ? Visibility.Visible : Visibility.Collapsed;
        StepsList.SelectedIndex = Math.Clamp(startingStep, 0, _titles.Length - 1);
        // Called directly as well, so the texts are filled even if setting the index raised no
        // SelectionChanged.
        Render();
    }

    private void Render()
    {
        // SelectionChanged can fire while InitializeComponent is still assigning the named
        // controls, so rendering is skipped until they exist.
        if (StepCounter is null || StepsList is null)
            return;

        // A deselected list (index -1) is shown as the first step rather than failing on a key
        // ending in -1.
        int index = Math.Clamp(StepsList.SelectedIndex, 0, _titles.Length - 1);
        // For index 2 this shows the localized step word followed by "3 / 5".
        StepCounter.Text = $"{Localization.T("guide.step")} {index + 1} / {_titles.Length}";
        // Keys are built from the index, so index 2 reads guide.title.2, and the same holds for
        // the next three texts.
        StepTitle.Text = Localization.T($"guide.title.{index}");
        StepDescription.Text = Localization.T($"guide.description.{index}");
        StepActionText.Text = Localization.T($"guide.action.{index}");
        StepWarning.Text = Localization.T("guide.warning_prefix") + Localization.T($"guide.warning.{index}");
        // On the last step the button offers a restart, which matches the modulo wrap in
        // Next_Click.
        NextButton.Content = index == _titles.Length - 1 ? Localization.T("guide.restart") : Localization.T("guide.next");
    }

    private void StepsList_SelectionChanged(object sender, SelectionChangedEventArgs e) => Render();

    private void Next_Click(object sender, RoutedEventArgs e)
    {
        // From index 4 this gives (4 + 1) % 5 = 0, back to the first step, and from -1 it gives 0.
        StepsList.SelectedIndex = (StepsList.SelectedIndex + 1) % _titles.Length;
    }

    private void GoToStep_Click(object sender, RoutedEventArgs e)
    {
        // The same clamp as Render, so a deselected list confirms the step 1 it shows, not -1.
        SelectedDestination = Math.Clamp(StepsList.SelectedIndex, 0, _titles.Length - 1);
        // Setting DialogResult closes a window opened with ShowDialog and makes ShowDialog return
        // true.
        DialogResult = true;
    }

    private void Glossary_Click(object sender, RoutedEventArgs e)
    {
        // This text is fixed here and is not passed through Localization like the step texts.
        string glossary =
            "KEYWORD: término que alguien busca en Internet.\n\n" +
            "VOLUMEN: estimación de búsquedas mensuales; no predice ventas.\n\n" +
            "COMPETENCIA ADS: competencia publicitaria, distinta de dificultad SEO.\n\n" +
            "RDAP: servicio de información pública sobre registros de dominio.\n\n" +
            "DNS: información técnica de un dominio; su ausencia no demuestra que esté libre.\n\n" +
            "POSIBLEMENTE LIBRE: evidencia orientativa; confirma antes de pagar.\n\n" +
            "REGISTRADOR: empresa que tramita el registro o renovación.\n\n" +
            "CARTERA: lista local de dominios en evaluación o ya contratados.";
        MessageBox.Show(this, glossary, "CyroRen · Diccionario básico", MessageBoxButton.OK, MessageBoxImage.Information);
    }

    /// <summary>
    /// Closing here leaves SelectedDestination at -1 and gives no true dialog result.
    /// </summary>
    private void Close_Click(object sender, RoutedEventArgs e) => Close();
}
