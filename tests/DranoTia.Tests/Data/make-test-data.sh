#!/usr/bin/env bash
# How the committed test data was made (OpenSSL 3, python3); run in this folder to make it anew.
# form.pdf: two pages; a text field, a check box and a radio group on page 1, an unsigned signature
# field and a push button on page 2. Pki/: a test CA (Pki/ca/ca.crt, the CaPath), the signer's PFX
# (password test1234, legacy encryption for Mono, without the CA so the chain comes from CaPath)
# with a CDP on loopback, the encryption certificate and key, an empty CRL and one revoking the signer.
set -e
python3 - <<'PY'
objs = [
 "<< /Type /Catalog /Pages 2 0 R /AcroForm << /Fields [5 0 R 6 0 R 7 0 R 8 0 R 9 0 R] /DA (/Helv 0 Tf 0 g) >> >>",
 "<< /Type /Pages /Kids [3 0 R 4 0 R] /Count 2 /MediaBox [0 0 612 792] >>",
 "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /CropBox [10 10 585 832] /Annots [5 0 R 6 0 R 10 0 R] /Contents 11 0 R /Resources << /Font << /F1 12 0 R >> >> >>",
 "<< /Type /Page /Parent 2 0 R /Annots [8 0 R 9 0 R] /Contents 11 0 R /Resources << /Font << /F1 12 0 R >> >> >>",
 "<< /FT /Tx /T (Name) /Type /Annot /Subtype /Widget /Rect [50 700 250 720] /P 3 0 R /V (Jan) >>",
 "<< /FT /Btn /T (Agree) /Type /Annot /Subtype /Widget /Rect [50 650 62 662] /P 3 0 R /V /Off /AS /Off >>",
 "<< /FT /Btn /Ff 49152 /T (Choice) /Kids [10 0 R] /V /Off >>",
 "<< /FT /Sig /T (Sig1) /Type /Annot /Subtype /Widget /Rect [100 100 300 160] /P 4 0 R /F 4 >>",
 "<< /FT /Btn /Ff 65536 /T (Print) /Type /Annot /Subtype /Widget /Rect [400 100 480 130] /P 4 0 R >>",
 "<< /Parent 7 0 R /Type /Annot /Subtype /Widget /Rect [50 600 62 612] /P 3 0 R /AS /Off >>",
 None,
 "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>",
]
stream = b"BT /F1 24 Tf 72 700 Td (Test form) Tj ET"
out, offs = bytearray(b"%PDF-1.4\n"), []
for i, o in enumerate(objs, 1):
    offs.append(len(out))
    body = (b"<< /Length %d >>\nstream\n" % len(stream) + stream + b"\nendstream") if o is None else o.encode()
    out += b"%d 0 obj\n" % i + body + b"\nendobj\n"
xref = len(out)
out += b"xref\n0 %d\n0000000000 65535 f \n" % (len(objs) + 1) + b"".join(b"%010d 00000 n \n" % o for o in offs)
out += b"trailer\n<< /Size %d /Root 1 0 R >>\nstartxref\n%d\n%%%%EOF\n" % (len(objs) + 1, xref)
open("form.pdf", "wb").write(out)
PY
tmp=$(mktemp -d); trap 'rm -rf "$tmp"' EXIT
openssl req -x509 -newkey rsa:2048 -nodes -keyout "$tmp/ca.key" -out Pki/ca/ca.crt -days 3650 -subj "/CN=Test Root CA" \
  -addext "basicConstraints=critical,CA:true" -addext "keyUsage=critical,keyCertSign,cRLSign"
cat > "$tmp/ext.cnf" <<'CNF'
[sign]
basicConstraints=CA:false
keyUsage=critical,digitalSignature,nonRepudiation
subjectKeyIdentifier=hash
authorityKeyIdentifier=keyid
crlDistributionPoints=URI:http://127.0.0.1:18099/testca.crl
[enc]
basicConstraints=CA:false
keyUsage=critical,keyEncipherment,dataEncipherment
subjectKeyIdentifier=hash
authorityKeyIdentifier=keyid
CNF
for n in sign enc; do
  openssl req -newkey rsa:2048 -nodes -keyout "$tmp/$n.key" -out "$tmp/$n.csr" -subj "/CN=Test $n"
  openssl x509 -req -in "$tmp/$n.csr" -CA Pki/ca/ca.crt -CAkey "$tmp/ca.key" -CAcreateserial -CAserial "$tmp/ca.srl" \
    -days 3650 -sha256 -extfile "$tmp/ext.cnf" -extensions $n -out "$tmp/$n.crt"
done
openssl pkcs12 -export -legacy -inkey "$tmp/sign.key" -in "$tmp/sign.crt" -passout pass:test1234 -out Pki/sign.pfx
openssl x509 -in "$tmp/enc.crt" -outform DER -out Pki/enc.cer
cp "$tmp/enc.key" Pki/enc.key
mkdir "$tmp/db"; touch "$tmp/db/index.txt"; echo 01 > "$tmp/db/crlnumber"
printf '[ca]\ndefault_ca=ca\ndatabase=%s/db/index.txt\ncrlnumber=%s/db/crlnumber\ndefault_md=sha256\ndefault_crl_days=3650\n' "$tmp" "$tmp" > "$tmp/crl.cnf"
gencrl() {
  openssl ca -config "$tmp/crl.cnf" -gencrl -keyfile "$tmp/ca.key" -cert Pki/ca/ca.crt -out "$tmp/crl.pem"
  openssl crl -in "$tmp/crl.pem" -outform DER -out "$1"
}
gencrl Pki/testca.crl
openssl ca -config "$tmp/crl.cnf" -revoke "$tmp/sign.crt" -keyfile "$tmp/ca.key" -cert Pki/ca/ca.crt
gencrl Pki/revoked.crl
