/*
 * Renders a public, static privacy policy page inside the authentication layout, without needing a
 * signed-in user. All content lives in four string constants: the browser title, the head
 * metadata, the policy body and its stylesheet. BuildRenderTree emits them in a fixed order. First
 * comes a PageTitle component, then a HeadContent component that carries the meta and canonical
 * link tags, then the body markup followed by the style block. The page has no injected services,
 * parameters, state or lifecycle overrides, so every render produces the same output.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using POS.Shared.Components.Layout;

namespace POS.Shared.Components.Pages;

/// <summary>
/// AllowAnonymous lets visitors reach this route without authenticating, and AuthLayout wraps it
/// instead of the main application shell.
/// </summary>
[AllowAnonymous]
[Layout(typeof(AuthLayout))]
[Route("/privacy-policy")]
public class PrivacyPolicyPage : ComponentBase
{
    /// <summary>
    /// This is plain text passed to AddContent, so it is encoded and can safely contain the pipe
    /// and spaces as written.
    /// </summary>
    private const string PageTitleText = "Privacy Policy | GaldaNo";

    /// <summary>
    /// The description, robots and canonical tags are raw markup. HeadContent moves them into the
    /// document head, which works only when the app root renders a HeadOutlet.
    /// </summary>
    private const string HeadMarkup = """
    <meta name="description" content="Read how GaldaNo and Syrenix Software LLP collect, use, store and protect business and personal information.">
        <meta name="robots" content="index,follow">
        <link rel="canonical" href="https://galdano.example/privacy-policy">
    """;

    /// <summary>
    /// The whole policy body is one unencoded markup string. Headings, lists, the warning boxes and
    /// the contact grid must stay valid HTML, and their class names must match the selectors in
    /// PolicyStyles. Edits to wording, section numbering or contact entries happen entirely inside
    /// this literal, because no part of it is built from data.
    /// </summary>
    private const string PolicyMarkup = """
    <main class="policy-page"><header class="policy-header"><a class="policy-brand" href="/" aria-label="GaldaNo home"><img src="branding/galdano-wordmark-dark.svg" alt="GaldaNo"></a>
            <a class="policy-back" href="/">Back to website</a></header>

        <article class="policy-card"><section class="policy-hero"><span>Privacy Policy</span>
                <h1>Privacy Policy</h1>
                <p>Last updated: July 13, 2026</p></section>

            <div class="policy-alert"><strong>Important notice:</strong>
                This Privacy Policy explains how GaldaNo collects, uses, stores and protects personal, business and operational information when you use our website, POS, billing, inventory, reporting, digital ordering and related services.
            </div>

            <section><h2>1. About GaldaNo</h2>
                <p>GaldaNo is a billing and business operations platform for restaurants, cafes, bakeries, cloud kitchens, QSRs, takeaway counters, mobile phone retailers, garment stores, grocery and marts, service counters and other retail businesses.</p>
                <p>GaldaNo is a product of <strong>Syrenix Software LLP</strong>, Riverton, Maharashtra, India. References to "GaldaNo", "we", "our" or "us" mean Syrenix Software LLP and the GaldaNo product, unless the context requires otherwise.</p></section>

            <section><h2>2. Information We Collect</h2>
                <p>We collect information that is necessary to provide, secure and improve our services. This may include:</p>
                <ul><li>Business name, outlet name, owner name, contact person name and designation.</li>
                    <li>Email address, phone number, country, city, address and billing details.</li>
                    <li>Business type such as restaurant, cafe, bakery, cloud kitchen, mobile retailer, garments, grocery, service counter or other retail domain.</li>
                    <li>Account credentials, role permissions, staff users, counter users and shift information.</li>
                    <li>Products, categories, variants, prices, tax/GST settings, inventory, stock movements and purchase entries.</li>
                    <li>Invoices, KOTs, orders, parked bills, payments, discounts, customer records and reports generated through GaldaNo.</li>
                    <li>Device, browser, IP address, login activity, usage logs, diagnostics and security events.</li>
                    <li>Support conversations, demo requests, feedback and communication preferences.</li></ul></section>

            <section><h2>3. How We Use Information</h2>
                <ul><li>To create and manage your GaldaNo account, outlets, counters and users.</li>
                    <li>To provide billing, POS, KOT, inventory, GST, accounting, reporting and related workflows.</li>
                    <li>To process support requests, demos, onboarding, training and service communication.</li>
                    <li>To improve product performance, security, reliability and user experience.</li>
                    <li>To detect misuse, prevent fraud, troubleshoot issues and protect business data.</li>
                    <li>To comply with legal, tax, accounting, regulatory and contractual obligations.</li>
                    <li>To send service updates, renewal reminders, product information and important notices.</li></ul></section>

            <section><h2>4. Business and Customer Data</h2>
                <p>Your invoices, products, customers, orders, stock, tax records and reports belong to your business. We use this information only to provide and operate GaldaNo services, support your account, maintain security, comply with applicable law and improve the platform.</p>
                <p>You are responsible for ensuring that your use of customer, staff, invoice and billing information through GaldaNo complies with applicable laws and your own business policies.</p></section>

            <section><h2>5. Sharing of Information</h2>
                <p>We do not sell your personal information. We may share limited information only where required for service delivery, compliance or security, including with:</p>
                <ul><li>Hosting, cloud infrastructure, database, analytics and security service providers.</li>
                    <li>Payment, communication, support and integration providers used to operate the platform.</li>
                    <li>Professional advisors, auditors, tax consultants or legal authorities where required.</li>
                    <li>Government, law enforcement or regulatory bodies when required by applicable law.</li></ul></section>

            <section><h2>6. Data Security</h2>
                <p>We use reasonable administrative, technical and organizational safeguards to protect information against unauthorized access, loss, misuse, alteration or disclosure. These safeguards may include access controls, role-based permissions, secure infrastructure, backups, monitoring and staff confidentiality practices.</p>
                <div class="policy-alert">
                    No internet, cloud, device or electronic storage system is 100% secure. We work to protect your information, but cannot guarantee absolute security.
                </div></section>

            <section><h2>7. Data Retention</h2>
                <p>We retain information for as long as needed to provide GaldaNo services, comply with legal and tax obligations, resolve disputes, enforce agreements and maintain business records. Certain invoice, tax, accounting and audit records may need to be retained for longer periods as required by applicable law.</p></section>

            <section><h2>8. Your Choices and Rights</h2>
                <p>Subject to applicable law, you may request access, correction, update, export, restriction or deletion of your personal information. Some business, invoice, GST, accounting or compliance records may not be deleted immediately if retention is legally required.</p>
                <p>For privacy requests, contact us at <a href="mailto:compliance@galdano.example">compliance@galdano.example</a>.</p></section>

            <section><h2>9. Cookies and Website Usage</h2>
                <p>Our website and services may use cookies or similar technologies to keep sessions active, remember preferences, improve performance, understand usage and secure the platform. You can control cookies through your browser settings, but some features may not work properly if cookies are disabled.</p></section>

            <section><h2>10. Third-Party Links and Integrations</h2>
                <p>GaldaNo may integrate with or link to third-party services such as payment providers, communication tools, delivery platforms, analytics providers or other operational services. Their privacy practices are governed by their own policies, and we are not responsible for third-party websites or services.</p></section>

            <section><h2>11. Children's Privacy</h2>
                <p>GaldaNo is intended for businesses and is not directed to children. We do not knowingly collect personal information from children. If you believe a child has provided personal information to us, please contact us so we can take appropriate steps.</p></section>

            <section><h2>12. International Use</h2>
                <p>GaldaNo may be accessed from India and other countries. By using our services, you understand that information may be processed in India or in other locations where our service providers operate, subject to reasonable safeguards and applicable laws.</p></section>

            <section><h2>13. Changes to This Policy</h2>
                <p>We may update this Privacy Policy from time to time. The updated policy will be posted on this page with a revised "Last updated" date. Continued use of GaldaNo after changes are posted means you accept the updated policy.</p></section>

            <section><h2>14. Contact Us</h2>
                <div class="policy-contact-grid"><div><strong>Support</strong>
                        <a href="mailto:support@galdano.example">support@galdano.example</a></div>
                    <div><strong>Sales</strong>
                        <a href="mailto:sales@galdano.example">sales@galdano.example</a></div>
                    <div><strong>Compliance</strong>
                        <a href="mailto:compliance@galdano.example">compliance@galdano.example</a></div>
                    <div><strong>Phone</strong>
                        <a href="tel:+910000000000">+91 0000000000</a></div></div>
                <p><strong>Syrenix Software LLP</strong><br>Riverton, Maharashtra, India</p></section></article></main>


    """;

    /// <summary>
    /// This stylesheet is written as a global style element rather than isolated CSS, so every
    /// selector is prefixed with policy- to limit collisions. Below 680px the rules shrink the page
    /// and card padding and switch the header from flex to a single-column grid. They also collapse
    /// the two-column contact grid to one column.
    /// </summary>
    private const string PolicyStyles = """
    <style>
        .policy-page {
            min-height: 100vh;
            padding: 28px;
            color: #101725;
            font-family: "Public Sans", Arial, sans-serif;
            background:
                radial-gradient(circle at 80% 10%, rgba(20, 184, 166, .12), transparent 22%),
                linear-gradient(135deg, #f8fafc, #eefaf7);
        }

        .policy-header {
            display: flex;
            align-items: center;
            justify-content: space-between;
            gap: 24px;
            max-width: 1060px;
            margin: 0 auto 22px;
        }

        .policy-brand img {
            display: block;
            width: 168px;
            height: 44px;
            object-fit: contain;
        }

        .policy-back {
            min-height: 44px;
            padding: 0 18px;
            border: 1px solid rgba(8, 123, 116, .18);
            border-radius: 999px;
            display: inline-flex;
            align-items: center;
            color: #087b74;
            font-weight: 700;
            text-decoration: none;
            background: rgba(255, 255, 255, .86);
        }

        .policy-card {
            max-width: 1060px;
            margin: 0 auto;
            padding: 42px;
            border: 1px solid rgba(16, 23, 37, .08);
            border-radius: 24px;
            background: rgba(255, 255, 255, .96);
            box-shadow: 0 34px 90px rgba(16, 23, 37, .1);
        }

        .policy-hero {
            padding-bottom: 26px;
            border-bottom: 1px solid rgba(8, 123, 116, .18);
        }

        .policy-hero span {
            color: #087b74;
            font-size: 13px;
            font-weight: 700;
            letter-spacing: .13em;
            text-transform: uppercase;
        }

        .policy-hero h1 {
            margin: 10px 0 0;
            font-size: clamp(36px, 4vw, 54px);
            line-height: 1.06;
            font-weight: 600;
        }

        .policy-hero p {
            margin: 12px 0 0;
            color: #657084;
            font-weight: 650;
        }

        .policy-card section {
            margin-top: 30px;
        }

        .policy-card h2 {
            margin: 0 0 12px;
            padding-left: 14px;
            border-left: 4px solid #087b74;
            color: #087b74;
            font-size: 24px;
            line-height: 1.22;
            font-weight: 600;
        }

        .policy-card p,
        .policy-card li {
            color: #334155;
            font-size: 15px;
            line-height: 1.74;
            font-weight: 550;
        }

        .policy-card a {
            color: #087b74;
            font-weight: 700;
        }

        .policy-card ul {
            display: grid;
            gap: 7px;
            margin: 12px 0 0;
            padding-left: 22px;
        }

        .policy-alert {
            margin-top: 24px;
            padding: 16px 18px;
            border: 1px solid rgba(245, 158, 11, .28);
            border-left: 4px solid #f59e0b;
            border-radius: 12px;
            background: #fffbeb;
            color: #78350f;
            line-height: 1.65;
        }

        .policy-contact-grid {
            display: grid;
            grid-template-columns: repeat(2, minmax(0, 1fr));
            gap: 14px;
            margin: 18px 0;
        }

        .policy-contact-grid div {
            padding: 18px;
            border: 1px solid rgba(8, 123, 116, .14);
            border-radius: 14px;
            background: #ecfdf5;
        }

        .policy-contact-grid strong,
        .policy-contact-grid a {
            display: block;
        }

        .policy-contact-grid strong {
            margin-bottom: 6px;
            color: #101725;
            font-weight: 600;
        }

        @media (max-width: 680px) {
            .policy-page {
                padding: 16px;
            }

            .policy-header,
            .policy-contact-grid {
                grid-template-columns: 1fr;
            }

            .policy-header {
                display: grid;
            }

            .policy-card {
                padding: 24px;
                border-radius: 18px;
            }
        }
    </style>
    """;

    /// <summary>
    /// Output order matters only within the body: the style block follows the markup and applies
    /// once both are in the DOM. The title and head fragments are portalled elsewhere by their
    /// components.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // PageTitle sets the browser tab title through the same head-outlet mechanism that
        // HeadContent uses.
        builder.OpenComponent<PageTitle>(0);
        // The title is supplied as a ChildContent render fragment. Its inner sequence number 2
        // belongs to the fragment's own builder, not to the outer sequence.
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(titleBuilder => titleBuilder.AddContent(2, PageTitleText)));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\n");
        builder.OpenComponent<HeadContent>(4);
        // Sequence 6 likewise lives inside the HeadContent fragment's builder, which is why it can
        // follow 5 without clashing with the outer frames.
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(headBuilder => headBuilder.AddMarkupContent(6, HeadMarkup)));
        builder.CloseComponent();
        builder.AddMarkupContent(7, "\n\n");
        // The body and styles are two separate markup frames (8 and 9). They are never recomputed,
        // so diffing finds them unchanged on any re-render.
        builder.AddMarkupContent(8, PolicyMarkup);
        builder.AddMarkupContent(9, PolicyStyles);
    }
}
